/*
 * Provides one shared text manager: Current creates it on first access and returns that same
 * instance afterwards.
 */
using System.Collections.Concurrent;

namespace Lib.Localization
{
    public class TextManager: CoreTextManager
    {
        private static TextManager cInstance;

        private TextManager():
            base()
        {
            
        }
        
        public static ITextManager Current
        {
            get
            {
                if (cInstance == null)
                    cInstance = new TextManager();

                return cInstance;
            }
        }
    }
}
