/*
 * Holds one FAQ entry as three strings: title, detail and text.
 */
namespace DataTransferObjectsLib
{
  public class FaqDto
  {
    public string Title { get; set; }
    public string Detail { get; set; }
    public string Text { get; set; }
  }
}
