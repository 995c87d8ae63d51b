/*
 * Exposes one static AppResources instance, shared by every LocalizedStrings object, through an
 * instance property.
 */
using RennoTro.lang;

namespace RennoTro
{
    public class LocalizedStrings
    {
        private static AppResources localizedresources = new AppResources();
        public AppResources Localizedresources { get { return localizedresources; } }
    }
}
