// Stand-in for Xamarin.Forms.Platform.Android: the platform part of showing an application's pages.
// Not the real library. It decides which pages are on screen (the top modal, else the main page,
// followed down through Shell, NavigationPage, TabbedPage and FlyoutPage), makes Shell content pages,
// sends Appearing/Disappearing as pages come and go, enables them so that DisplayAlert and
// DisplayActionSheet arrive here, creates a renderer for each element of the shown page and lays the
// page out on a phone-sized screen; the rows of its visible lists get ItemAppearing as they are bound.
// The device program calls Update after each piece of work on its main loop, answers dialogs with
// Answer and presses Back through the activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class FormsPlatform : IDisposable
    {
        #region State

        private readonly Context _context;
        private readonly List<object> _dialogs = new List<object>();
        private readonly List<Page> _shown = new List<Page>();
        private readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private readonly HashSet<Element> _watched = new HashSet<Element>();
        private readonly ConditionalWeakTable<Cell, object> _rowsShown = new ConditionalWeakTable<Cell, object>();
        private bool _treeChanged = true;

        public FormsPlatform(Context context, Application application)
        {
            _context = context;
            Application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, args) => _dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, args) => _dialogs.Add(args));
            Current = this;
        }

        /// <summary>The platform of the activity that loaded the application last.</summary>
        public static FormsPlatform Current { get; private set; }

        public Application Application { get; }

        /// <summary>Open alerts and action sheets (AlertArguments, ActionSheetArguments), oldest first.</summary>
        public IReadOnlyList<object> Dialogs => _dialogs;

        /// <summary>The pages on screen, outermost first; the last is the page the user sees.</summary>
        public IReadOnlyList<Page> ShownPages => _shown;

        public Page CurrentPage => _shown.LastOrDefault();

        public IVisualElementRenderer GetRenderer(VisualElement element) => _renderers.TryGetValue(element, out var renderer) ? renderer : null;

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            foreach (var element in _watched)
            {
                element.DescendantAdded -= OnDescendantAdded;
            }

            if (Current == this)
            {
                Current = null;
            }
        }

        #endregion

        #region Shown pages

        /// <summary>
        /// Brings the screen up to date: pages that left get Disappearing (innermost first), pages that
        /// came get enabled and Appearing (outermost first), one at a time, since an Appearing handler
        /// may navigate again. As on the phones, a Shell itself gets neither; its pages do.
        /// </summary>
        public void Update()
        {
            for (var round = 0; round < 20; round++)
            {
                var wanted = ComputeShownPages();
                var same = 0;
                while (same < wanted.Count && same < _shown.Count && wanted[same] == _shown[same])
                {
                    same++;
                }

                if (same == wanted.Count && same == _shown.Count)
                {
                    break;
                }

                _treeChanged = true;
                var gone = _shown.Skip(same).Where(p => !wanted.Contains(p)).Reverse().ToList();
                _shown.RemoveRange(same, _shown.Count - same);
                foreach (var page in gone.Where(p => !(p is Shell)))
                {
                    ((IPageController)page).SendDisappearing();
                }

                if (same < wanted.Count)
                {
                    var page = wanted[same];
                    _shown.Add(page);
                    if (_watched.Add(page))
                    {
                        page.DescendantAdded += OnDescendantAdded;
                    }
                    page.IsPlatformEnabled = true;
                    if (!(page is Shell))
                    {
                        ((IPageController)page).SendAppearing();
                    }
                }
            }

            if (_treeChanged && CurrentPage != null)
            {
                _treeChanged = false;
                Realize(CurrentPage);
            }

            if (CurrentPage != null)
            {
                ShowRows(CurrentPage);
            }
        }

        private List<Page> ComputeShownPages()
        {
            var pages = new List<Page>();
            var modals = Application.MainPage?.Navigation.ModalStack;
            for (var page = modals?.Count > 0 ? modals[modals.Count - 1] : Application.MainPage; page != null; page = Inner(page))
            {
                pages.Add(page);
            }

            return pages;
        }

        /// <summary>The page shown inside a page that holds others, or null.</summary>
        private static Page Inner(Page page)
        {
            switch (page)
            {
                case Shell shell:
                    var section = shell.CurrentItem?.CurrentItem;
                    if (section?.Stack.Count > 1)
                    {
                        return section.Stack[section.Stack.Count - 1];
                    }

                    return section?.CurrentItem == null ? null : ((IShellContentController)section.CurrentItem).GetOrCreateContent();
                case IPageContainer<Page> container:
                    return container.CurrentPage;
                case FlyoutPage flyout:
                    return flyout.Detail;
                default:
                    return null;
            }
        }

        private void OnDescendantAdded(object sender, ElementEventArgs e) => _treeChanged = true;

        #endregion

        #region Renderers and layout

        /// <summary>Creates the renderers of the page and its elements that have none yet, then lays the page out.</summary>
        private void Realize(Page page)
        {
            foreach (var element in new[] { page }.Concat(((IElementController)page).Descendants()).OfType<VisualElement>())
            {
                if (_renderers.TryGetValue(element, out _))
                {
                    continue;
                }

                var type = Registrar.Registered.GetHandlerType(element.GetType());
                var renderer = type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type)
                    ? (IVisualElementRenderer)Activator.CreateInstance(type, _context)
                    : new DefaultRenderer(_context);
                _renderers.Add(element, renderer);
                renderer.SetElement(element);
                Forms.SendViewInitialized(element, renderer.View);
            }

            var screen = Device.Info.ScaledScreenSize;
            page.Layout(new Rectangle(0, 0, screen.Width, screen.Height));
        }

        /// <summary>
        /// A list's rows come into view as a phone's list adapter binds them: each row (templated
        /// cell) of a visible list gets ItemAppearing once; a new items source brings new rows.
        /// </summary>
        private void ShowRows(Page page)
        {
            foreach (var list in ((IElementController)page).Descendants().OfType<ListView>().Where(IsVisible))
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (var i = 0; i < rows.Count; i++)
                {
                    var row = rows[i];
                    if (!_rowsShown.TryGetValue(row, out _))
                    {
                        _rowsShown.Add(row, null);
                        list.SendCellAppearing(row);
                    }
                }
            }
        }

        /// <summary>Shown when it and every element holding it are visible.</summary>
        public static bool IsVisible(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is VisualElement { IsVisible: false })
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Dialogs and Back

        /// <summary>Closes the dialog with the button showing <paramref name="button"/> (null: dismissed with Back).</summary>
        public void Answer(object dialog, string button)
        {
            _dialogs.Remove(dialog);
            switch (dialog)
            {
                case AlertArguments alert:
                    alert.SetResult(button != null && button == alert.Accept);
                    break;
                case ActionSheetArguments sheet:
                    sheet.SetResult(button);
                    break;
            }
        }

        /// <summary>Back goes to the top modal page, which may handle it, else it is popped; without a modal the main page decides.</summary>
        public bool SendBackButtonPressed()
        {
            var root = Application.MainPage;
            var modals = root?.Navigation.ModalStack;
            if (root == null || modals.Count == 0)
            {
                return root?.SendBackButtonPressed() ?? false;
            }

            if (!modals[modals.Count - 1].SendBackButtonPressed())
            {
                root.Navigation.PopModalAsync();
            }

            return true;
        }

        #endregion
    }
}
