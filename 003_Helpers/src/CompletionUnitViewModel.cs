using Xamarin.Forms;

namespace Library
{
    /// <summary>
    /// One executor's completion of an order, as a row of the order's report.
    /// </summary>
    public class CompletionUnitViewModel
    {
        public string ExecutorId { get; set; }
        public string CompletionResultString { get; set; }
        public Color Color { get; set; }
    }
}
