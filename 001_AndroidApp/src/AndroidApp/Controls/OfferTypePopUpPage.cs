/*
 * Builds a popup offering five offer types as tiles, in the order they are added. Each MenuTile
 * gets a label, a glyph, the VkCreateTask page type, the same MainMdp.Client, its OfferType and a
 * colour.
 */
using Library;
namespace AndroidApp.Controls;

public partial class OfferTypePopUpPage : Rg.Plugins.Popup.Pages.PopupPage
{
    public OfferTypePopUpPage()
    {
        // Must run first, so that OfferTypesFlexLayout exists before the tiles are added to it.
        InitializeComponent();
        
        OfferTypesFlexLayout.Children.Add(new MenuTile("Лайки" ,"\uF004", typeof(VkCreateTask), MainMdp.Client, OfferType.Like, true, "#D80027"));
        OfferTypesFlexLayout.Children.Add(new MenuTile("Друзья" ,"\uF500", typeof(VkCreateTask), MainMdp.Client, OfferType.Friend, true, "#4044FC"));
        OfferTypesFlexLayout.Children.Add(new MenuTile("Участники" ,"\uF0C0", typeof(VkCreateTask), MainMdp.Client, OfferType.Group, true, "#2787F5"));
        OfferTypesFlexLayout.Children.Add(new MenuTile("Репосты" ,"\uF064", typeof(VkCreateTask), MainMdp.Client, OfferType.Repost, true, "#8D5DEC"));
        OfferTypesFlexLayout.Children.Add(new MenuTile("Комментарии" ,"\uF075", typeof(VkCreateTask), MainMdp.Client, OfferType.Comment, true, "#522BEB"));
    }
}
