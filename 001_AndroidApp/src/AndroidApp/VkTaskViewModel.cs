/*
 * Bindable display model for one available task. The constructor turns a Helpers.AvailableTask
 * into a task caption, reward text, creator comment, icon glyph and number label, while IsBusy and
 * CompletionResult are settable state with notifications. Every notification is posted to the main
 * thread, so handlers run after the setter has returned, not inside it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Library;
using Xamarin.Essentials;

namespace AndroidApp
{
    public class VkTaskViewModel : INotifyPropertyChanged
    {
        CompletionResult completionResult;
        bool isBusy;
        /// <summary>
        /// Backing stores for WhatToDo, Reward and Comment. They are private auto-properties and
        /// raise nothing when written directly.
        /// </summary>
        string whatToDo { get; set; }
        public int OfferId { get; set; }
        string reward { get; set; }
        string comment { get; set; }
        public string? IconSource { get; set; }
        public Helpers.AvailableTask AvailableTask { get; set; }
        public string? OfferNum { get; set; }
        /// <summary>
        /// Leaves every property at its default: null text and no task.
        /// </summary>
        public VkTaskViewModel()
        {


        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public VkTaskViewModel(Helpers.AvailableTask taskReceived)
        {
            // A null name from the enum lookup becomes an empty caption.
            WhatToDo = EnumsToNames.GetNameOfOfferType(taskReceived.Type) ?? "";
            Reward = $"{taskReceived.Reward}";
            // Builds "CreatorsName: Comment" only when a comment exists. A null or empty comment
            // leaves the whole line empty, creator name included.
            Comment = string.IsNullOrEmpty(taskReceived.Comment) ? string.Empty : taskReceived.CreatorsName + ": " + taskReceived.Comment;
            AvailableTask = taskReceived;
            // Looked up from the same name as WhatToDo but before the null fallback. The resolver
            // returns null for any name it does not list.
            IconSource = IconSourceResolver(EnumsToNames.GetNameOfOfferType(taskReceived.Type));
            OfferId = taskReceived.OfferId;
            // For example, OfferId 42 gives "№42".
            OfferNum = $"№{taskReceived.OfferId}";
        }

        public CompletionResult CompletionResult
        {
            get
            {
                return completionResult;
            }
            set
            {
                completionResult = value;
                OnPropertyChanged(nameof(CompletionResult));
            }
        }

        public string WhatToDo
        {
            get
            {
                return whatToDo;
            }
            set
            {
                // Equal values raise no notification; the same check guards Reward and Comment.
                if (whatToDo != value)
                {
                    whatToDo = value;
                    OnPropertyChanged(nameof(WhatToDo));
                }
            }
        }

        public string Reward
        {
            get
            {
                return reward;
            }
            set
            {
                if (reward != value)
                {
                    reward = value;
                    OnPropertyChanged(nameof(Reward));
                }
            }
        }
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                if (comment != value)
                {
                    comment = value;
                    OnPropertyChanged(nameof(Comment));
                }
            }
        }

        private string? IconSourceResolver(string offerType)
        {
            return offerType switch
            {
                "Добавить в друзья" => "\uf234",
                "Прокомментировать" => "\uf075",
                "Вступить в группу" => "\uf0c0",
                "Поставить лайк" => "\uf004",
                "Сделать репост" => "\uf064",
                "Тип задания не указан" => "\uf128",
                _ => null

            };
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            // Properties can be set from background tasks. The event is queued to the UI thread
            // and arrives after the setter returns.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
            });
        }
    }
}
