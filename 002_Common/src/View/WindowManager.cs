/*
 * Creates WindowView instances by cloning the WindowView held in Dependency, which serves as a
 * prototype. Each clone's show and hide are forwarded to this manager's events. The template
 * overload also clones a registered content template, copies its title, tags, buttons and flags
 * onto the view, and mounts the clone's RectTransform as the view's content.
 */
using System;
using System.Linq;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.UX;
using UnityEngine;

namespace Common.View
{
    public class WindowManager : MonoBehaviour
    {
        public Action<WindowView> OnWindowHide;
        public Action<WindowView> OnWindowShow;

        private WindowContentTemplate GetContentTemplate(string code)
        {
            if (WindowContentTemplate.TryGet(code, out var template))
                return template;

            // An unregistered template code is an error, not a null result.
            throw new Exception($"Cannot find window content template with code = {code}");
        }

        public WindowView NewWindow()
        {
            if (!Dependency.TryGet(out WindowView view))
                throw new Exception("Cannot find WindowView in DI to create window");

            // Every call returns a fresh clone, and its OnHide and OnShow forward to OnWindowHide
            // and OnWindowShow.
            view = view.Clone();
            view.OnHide += o => OnWindowHide?.Invoke(view);
            view.OnShow += () => OnWindowShow?.Invoke(view);
            return view;
        }

        // ReSharper disable once IdentifierTypo
        public WindowView NewWindow(string contentTemplate, object context = null)
        {
            var view = NewWindow();
            // Cloning gives each window its own content instance, so the context and window view
            // set next belong to this window only.
            var what = GetContentTemplate(contentTemplate).Clone();
            what.SetContext(context);
            what.SetWindowView(view);
            view.Code = contentTemplate;
            view.AddTags(what.Tags);
            view.SetText("");
            view.SetTitle(what.Title);

            // Button items are rebuilt with their text and extra text translated through T().
            // Their listeners forward to the template item's events, so handlers wired on the
            // template still fire when the window's copy is selected.
            view.SetButtons(what.Buttons.Select(item =>
            {
                var i = new ListViewItem(
                        item.Text.T(),
                        item.Icon, item.ExtraText.T())
                    { Counter = item.Counter, Value = item.Value, Uid = item.Uid, Flags = item.Flags };
                i.OnSelected.AddListener(it => item.OnSelected?.Invoke(it));
                i.OnBeforeSelected.AddListener(it => item.OnBeforeSelected?.Invoke(it));
                return i;
            }).ToArray());

            view.SetModalTooltipSortingOrder(what.ModalTooltipSortingOrder);
            view.SetContent(what.GetComponent<RectTransform>());
            if (what.Closeable)
            {
                view.EnableCloseButton();
            }
            else
            {
                view.DisableCloseButton();
            }
            // Only a positive width is applied; the default of -1 leaves the view's width
            // unchanged.
            if (what.CustomWidth > 0)
            {
                view.SetWidth(what.CustomWidth);
            }
            if (what.DestroyOnHide)
                view.SetDestroyOnHide();
            if (what.PauseTimeScale)
                view.SetPauseTimeScale();
            // The template's result event receives the value the view reports when it hides.
            if (what.OnResult != null)
                view.OnHide += o => what.OnResult.Invoke(o);
            if (what.AlwaysModal)
                view.SetAlwaysModal();

            return view;
        }
    }
}
