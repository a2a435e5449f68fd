/*
 * Holds status messages from namespace App.Validation, resolved when an instance is created.
 */
using Lib.Localization;

namespace Lib.ViewModels
{
    public class Validation: Base
    {
        public readonly string Validated = TextManager.Current.Get("App.Validation", "Validated");

        public readonly string DoesNotExist = TextManager.Current.Get("App.Validation", "DoesNotExist");

        /// <summary>
        /// Namespace and key compare with case-sensitive string equality, so the XML key must be
        /// spelled InValid exactly.
        /// </summary>
        public readonly string InValid = TextManager.Current.Get("App.Validation", "InValid");

        public readonly string Validating = TextManager.Current.Get("App.Validation", "Validating");

        public readonly string Issued = TextManager.Current.Get("App.Validation", "Issued");
    }
}
