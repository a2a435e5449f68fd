/*
 * Records one executor's completion result for an offer; a null DateCreated means no date was set.
 */
using Library;
using System;

namespace DataTransferObjectsLib
{
    public sealed class CompletionHistoryDto
    {
        public string ExecutorId { get; set; }
        public CompletionResult CompletionResult { get; set; }
        public DateTimeOffset? DateCreated { get; set; }
    }
}
