// Stand-in for Acr.UserDialogs (replacement written for this project): dialogs are shown on the console and answered by the next line typed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task<PromptResult> PromptAsync(PromptConfig config);

        Task<bool> ConfirmAsync(ConfirmConfig config);

        Task AlertAsync(AlertConfig config);
    }

    public static partial class UserDialogs
    {
        // Open dialogs, the newest on top (as on a phone): the line shown and what an answer does.
        static readonly List<KeyValuePair<string, Action<string>>> open = new List<KeyValuePair<string, Action<string>>>();

        public static IUserDialogs Instance { get; } = new ConsoleUserDialogs();

        // The launcher hands each typed line (null at end of input) here; true when it answered an open dialog.
        public static bool Answer(string line)
        {
            Action<string> answer;
            lock (open)
            {
                if (open.Count == 0)
                {
                    return false;
                }
                answer = open[open.Count - 1].Value;
                open.RemoveAt(open.Count - 1);
                if (open.Count > 0)
                {
                    Console.Out.WriteLine(open[open.Count - 1].Key);
                }
            }
            answer(line);
            return true;
        }

        static Task<T> Show<T>(string text, Func<string, T> interpret)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (open)
            {
                open.Add(new KeyValuePair<string, Action<string>>(text, line => completion.TrySetResult(interpret(line))));
                Console.Out.WriteLine(text);
            }
            return completion.Task;
        }

        class ConsoleUserDialogs : IUserDialogs
        {
            public Task<PromptResult> PromptAsync(PromptConfig config)
            {
                string text = "[prompt] " + config.Title;
                if (!string.IsNullOrEmpty(config.Placeholder))
                {
                    text += " (" + config.Placeholder + ")";
                }
                if (config.InputType == InputType.Password)
                {
                    text += " (password)";
                }
                return Show(text, line => string.IsNullOrEmpty(line) ? new PromptResult(false, string.Empty) : new PromptResult(true, line));
            }

            public Task<bool> ConfirmAsync(ConfirmConfig config)
            {
                string text = "[confirm] " + config.Title + " (" + config.OkText + "/" + config.CancelText + ": y/n)";
                return Show(text, line =>
                {
                    string answer = line?.Trim().ToLowerInvariant();
                    return answer == "y" || answer == "yes";
                });
            }

            public Task AlertAsync(AlertConfig config)
            {
                return Show("[alert] " + config.Title + ": " + config.Message, line => true);
            }
        }
    }
}
