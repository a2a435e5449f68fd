/*
 * Returns a completion outcome with a message and a flag to show a warning.
 */
using Library;

namespace DataTransferObjectsLib
{
    public class CompletionResultDto
    {
        public string Message { get; set; }
        public bool ShowWarning { get; set; }
        public CompletionResult Result { get; set; }
    }
}
