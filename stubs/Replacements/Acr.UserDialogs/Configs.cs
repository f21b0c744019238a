// Stand-in for Acr.UserDialogs (replacement written for this project): the dialog configurations and results the app uses.
namespace Acr.UserDialogs
{
    /// <summary>
    /// This stub's InputType has three members; the enum in Acr.UserDialogs has more, such as
    /// Number and Phone.
    /// </summary>
    public enum InputType
    {
        Default,
        Password,
        Url
    }

    public class PromptConfig
    {
        public InputType InputType { get; set; }

        public string OkText { get; set; }

        public string Title { get; set; }

        public string Placeholder { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    public class ConfirmConfig
    {
        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public string Title { get; set; }
    }

    public class AlertConfig
    {
        public string Message { get; set; }

        public string Title { get; set; }
    }
}
