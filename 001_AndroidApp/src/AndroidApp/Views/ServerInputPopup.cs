/*
 * Modal popup that collects a server and port for MainPage. It is pre-filled with the current
 * values and cannot be dismissed by tapping outside. Its own code closes it only through OK once
 * both fields are non-blank, after which the caller reads Server and Port.
 */
using CommunityToolkit.Maui.Views;

namespace AndroidApp.Views;

public class ServerInputPopup : Popup
{
    /// <summary>
    /// Stays empty until OK succeeds, so the caller reads either the accepted input or empty
    /// strings.
    /// </summary>
    public string Server { get; private set; } = string.Empty;
    public string Port { get; private set; } = string.Empty;

    private Entry serverEntry;
    private Entry portEntry;
    private Label errorLabel;

    public ServerInputPopup(string currentServer = "", string currentPort = "")
	{
        CanBeDismissedByTappingOutsideOfPopup = false;

        var layout = new VerticalStackLayout
        {
            Padding = 20,
            Spacing = 15
        };

        var title = new Label
        {
            Text = "Indique os dados do servidor",
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };

        serverEntry = new Entry
        {
            Placeholder = "Servidor",
            Text = currentServer
        };

        // The numeric keyboard only changes the on-screen keys; OkButton_Clicked checks only for
        // blank text, not for a numeric port.
        portEntry = new Entry
        {
            Placeholder = "Porta",
            Keyboard = Keyboard.Numeric,
            Text = currentPort
        };

        errorLabel = new Label
        {
            TextColor = Colors.Red,
            IsVisible = false,
            HorizontalOptions = LayoutOptions.Center
        };

        var okButton = new Button
        {
            Text = "OK"
        };
        okButton.Clicked += OkButton_Clicked;

        layout.Children.Add(title);
        layout.Children.Add(serverEntry);
        layout.Children.Add(portEntry);
        layout.Children.Add(errorLabel);
        layout.Children.Add(okButton);

        Content = new Frame
        {
            Content = layout,
            CornerRadius = 8,
            HasShadow = true
        };
    }

    private void OkButton_Clicked(object? sender, EventArgs e)
    {
        // Whitespace-only input counts as empty. The error label is shown and the popup stays open
        // until both fields have text.
        if (string.IsNullOrWhiteSpace(serverEntry.Text) ||
            string.IsNullOrWhiteSpace(portEntry.Text))
        {
            errorLabel.Text = "É necessário indicar o servidor e a porta.";
            errorLabel.IsVisible = true;
            return;
        }

        Server = serverEntry.Text;
        Port = portEntry.Text;

        Close();
    }
}
