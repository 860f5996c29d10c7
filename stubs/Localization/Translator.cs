// Stand-in for the localization library's Translator (translated strings by key). Written for this project from how the game
// calls it, not the library's code. No translations are loaded, so every lookup misses and the game keeps its own text.
namespace Localization
{
    public class Translator
    {
        static Translator instance;

        public static Translator Instance
        {
            get { return instance ?? (instance = new Translator()); }
        }

        public bool TryGetString(string key, out string value)
        {
            value = null;
            return false;
        }
    }
}
