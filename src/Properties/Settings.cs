/*
 * Adds a public parameterless constructor and two empty setting-change and saving handlers to the
 * partial Settings class.
 */
namespace PantheonLauncher.Properties {
    
    internal sealed partial class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
