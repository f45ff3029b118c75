namespace StorySchema {

    /// <summary>
    /// A paragraph of a story node: its text, and the full page image shown before it (or null).
    /// </summary>
    public class Para {

        public string image;

        public string text;

        public Para() {
        }

        public Para(string image, string text) {
            this.image = image;
            this.text = text;
        }

        public override string ToString()
        {
            return string.Format("[para: image='{0}', text='{1}']", image, text);
        }
    }
}
