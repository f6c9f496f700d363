namespace MS {
    // One line of the publish table: a file's name in the published folder and its hash.
    public class Pair {
        public string filename;
        public string filecode;
    }
}
