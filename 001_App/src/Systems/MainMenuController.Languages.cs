using System.Linq;
using Common.Types;
using Common.UX;

namespace App.Systems {
    public partial class MainMenuController {
        /// <summary>
        /// Lists the languages by title, the current one selected; choosing one switches to it.
        /// </summary>
        private void HandleLanguages() {
            languages.Items = L18N.Languages
                .Select(code => new ListViewItem(L18N.GetLanguage(code).Title) { Value = code })
                .ToArray();
            if (L18N.CurrentLanguage != null) languages.SelectByValue(L18N.CurrentLanguage.Code, false);

            languages.OnSelected.AddListener((item, _) => {
                if (item?.Value is string code && code != L18N.CurrentLanguage?.Code) L18N.SetLanguage(code);
            });
        }
    }
}
