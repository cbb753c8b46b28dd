using ZalsaTor.Enums;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Contact method presented on the login screen as a compact toggle.
    /// </summary>
    public class ContactMethodOption
    {
        public ContactMethod Method { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string IconSource { get; set; } = string.Empty;
        public string IconSourceSelected { get; set; } = string.Empty;
        public bool IsSelected { get; set; }
        /// <summary>
        /// Derived from IsSelected for binding; since neither property raises change events, the UI
        /// only reflects a selection present when it binds.
        /// </summary>
        public bool IsNotSelected => !IsSelected;
    }
}
