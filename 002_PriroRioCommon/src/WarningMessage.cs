/*
 * Holds a warning's text and an optional link text and URL for more information. The one-argument
 * constructor leaves both link fields as empty strings, never null, and all three values can still
 * be set after construction.
 */
namespace PriroRio.Common {
    public class WarningMessage {
        protected string text = string.Empty;
        protected string moreInformationText = string.Empty;
        protected string moreInformationUrl = string.Empty;

        public WarningMessage( string text ) {
            this.text = text;
        }

        public WarningMessage( string text, string moreInformationText, string moreInformationUrl )
            : this( text ) {
                this.moreInformationText = moreInformationText;
                this.moreInformationUrl = moreInformationUrl;
            }

        public string Text {
            get { return text; }
            set { text = value; }
        }

        public string MoreInformationText {
            get { return moreInformationText; }
            set { moreInformationText = value; }
        }

        public string MoreInformationUrl {
            get { return moreInformationUrl; }
            set { moreInformationUrl = value; }
        }
    }
}
