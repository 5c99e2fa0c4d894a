/*
 * Shows a single message label and fills it with a fixed text for each error type; each SetError
 * call overwrites the previous text.
 */
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class ErrorPageView : PageView, IErrorPageView
    {
        /// <summary>
        /// Kept so SetError can replace its text after construction.
        /// </summary>
        private readonly System.Windows.Forms.Label message;

        public ErrorPageView(IErrorPagePresenter presenter)
            : base(presenter, "The Update Service ran into a problem")
        {
            message = Add(new System.Windows.Forms.Label(), 60);
            message.Name = "errorMessage";
        }

        public void SetError(ErrorType type)
        {
            // Each named ErrorType gets its own text, and any other value falls to the default
            // unknown-error text.
            switch (type)
            {
                case ErrorType.CheckingForUpdatesError:
                    message.Text = "The check for updates failed. Check your network connection and try again.";
                    break;
                case ErrorType.DownloadError:
                    message.Text = "The updates could not be downloaded. Check your network connection and try again.";
                    break;
                case ErrorType.InstallError:
                    message.Text = "The updates could not be installed.";
                    break;
                case ErrorType.ConfigError:
                    message.Text = "The Update Service is not set up correctly. Reinstall the Update Service.";
                    break;
                // NoErrorMessage still shows a generic line rather than leaving the label empty.
                case ErrorType.NoErrorMessage:
                    message.Text = "The Update Service could not finish.";
                    break;
                default:
                    message.Text = "The Update Service ran into an unknown error.";
                    break;
            }
        }
    }
}
