namespace StorySchema {

    /// <summary>
    /// Identifies an option of a circular menu: its icon, and an index telling apart options with the same icon.
    /// </summary>
    [System.Serializable]
    public struct IconKey {

        public Icon type;

        public int index;

        public IconKey(Icon type, int index) {
            this.type = type;
            this.index = index;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is IconKey))
            {
                return false;
            }
            IconKey other = (IconKey)obj;
            return type == other.type && index == other.index;
        }

        public override int GetHashCode()
        {
            return ((int)type << 8) ^ index;
        }

        public static bool operator ==(IconKey a, IconKey b)
        {
            return a.type == b.type && a.index == b.index;
        }

        public static bool operator !=(IconKey a, IconKey b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", type, index);
        }
    }
}
