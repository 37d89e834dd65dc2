// Part of the framework stand-in: a dialog the shell showed, recorded so that a run can read and answer it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileFabric.Infrastructure.Classes
{
    public class DialogRecord
    {
        private readonly TaskCompletionSource<bool> _answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly Action _okAction;

        internal DialogRecord(string title, string message, bool isOkCancel, Action okAction, params string[] buttons)
        {
            Title = title;
            Message = message;
            IsOkCancel = isOkCancel;
            Buttons = buttons;
            _okAction = okAction;
        }

        public string Title { get; }

        public string Message { get; }

        // ShowMessage: [cancel]; ShowOkCancelDialog: [okText, cancelText].
        public IReadOnlyList<string> Buttons { get; }

        public bool IsOkCancel { get; }

        public bool IsAnswered => _answer.Task.IsCompleted;

        // True when accepted (OK), false when cancelled; null while pending.
        public bool? Accepted => IsAnswered ? _answer.Task.Result : (bool?)null;

        public Task<bool> Completion => _answer.Task;

        // Dismisses the dialog; accepting an OK/Cancel dialog runs its OK action here. A second answer is ignored.
        public void Answer(bool accept = true)
        {
            if (_answer.TrySetResult(accept) && accept && IsOkCancel)
                _okAction?.Invoke();
        }

        public override string ToString() => $"{Title}: {Message} [{string.Join(" | ", Buttons)}]";
    }
}
