/*
 * Builds ready-made Xamarin.Forms toolbar items for pages. Each item gets localized text from
 * Properties.Resources, an icon made from a font glyph through ImageSourceFactory, a Command that
 * wraps the work, an order and a priority. Within each group, the shorter overloads fill in
 * missing arguments and forward to the longest overload, which is the only one that creates the
 * item. Some items wrap an action from the caller, while the default refresh and both language
 * items call RemarksManager or UserDialog themselves. Each call returns a new ToolbarItem, so no
 * instance is shared between pages.
 */
using System.Collections.Generic;

using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Remarks;

using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Toolbar
{
    public static class ToolbarItemManager
    {
        #region Refresh
        /// <summary>
        /// The default refresh reloads remarks through RemarksManager.LoadRemarks. The async lambda
        /// becomes a plain System.Action, so the command starts the load but does not wait for it
        /// to finish.
        /// </summary>
        public static ToolbarItem Refresh()
        {
            return Refresh(async () =>
            {
                await RemarksManager.LoadRemarks();
            });
        }

        public static ToolbarItem Refresh(System.Action action)
        {
            // When no priority is given, the numeric value of the ToolbarItemOrder.Default enum
            // member is used as the priority.
            return Refresh(action, (int)ToolbarItemOrder.Default);
        }

        public static ToolbarItem Refresh(System.Action action, int priority)
        {
            var refresh = new ToolbarItem
            {
                Text = Properties.Resources.Action_Refresh,
                IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF450"),
                Command = new Command(() =>
                {
                    // Because of the null-conditional call, a null action gives an item whose
                    // command runs and does nothing.
                    action?.Invoke();
                }),
                Order = ToolbarItemOrder.Default,
                Priority = priority
            };

            return refresh;
        }
        #endregion

        #region Language
        public static ToolbarItem ChangeAppLanguage(Page currentPage)
        {
            return ChangeAppLanguage(currentPage, (int)ToolbarItemOrder.Default);
        }

        /// <summary>
        /// The page is captured in the command closure and passed to UserDialog.ChangeAppLanguage
        /// each time the item is tapped.
        /// </summary>
        public static ToolbarItem ChangeAppLanguage(Page currentPage, int priority)
        {
            var changeAppLanguage = new ToolbarItem
            {
                Text = Properties.Resources.Settings_Language,
                IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF59F"),
                Command = new Command(async () =>
                {
                    await UserDialog.ChangeAppLanguage(currentPage);
                }),
                Order = ToolbarItemOrder.Default,
                Priority = priority
            };

            return changeAppLanguage;
        }

        public static ToolbarItem ChangeRemarkLanguage(Page currentPage, IEnumerable<string> languages)
        {
            return ChangeRemarkLanguage(currentPage, languages, (int)ToolbarItemOrder.Default);
        }

        /// <summary>
        /// The closure captures the languages sequence itself, not a copy, and passes it to
        /// UserDialog.ChangeRemarkLanguage each time the command runs. The dialog therefore
        /// receives the collection as it is at tap time.
        /// </summary>
        public static ToolbarItem ChangeRemarkLanguage(Page currentPage, IEnumerable<string> languages, int priority)
        {
            var changeAppLanguage = new ToolbarItem
            {
                Text = Properties.Resources.Settings_RemarkLanguage,
                IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF59F"),
                Command = new Command(async () =>
                {
                    await UserDialog.ChangeRemarkLanguage(currentPage, languages);
                }),
                Order = ToolbarItemOrder.Default,
                Priority = priority
            };

            return changeAppLanguage;
        }
        #endregion

        #region Share
        /// <summary>
        /// Unlike Refresh and the language items, Share and ClearContent let the caller choose the
        /// ToolbarItemOrder as well as the priority. This overload keeps the default priority.
        /// </summary>
        public static ToolbarItem Share(System.Action action, ToolbarItemOrder toolbarItemOrder)
        {
            return Share(action, (int)ToolbarItemOrder.Default, toolbarItemOrder);
        }

        public static ToolbarItem Share(System.Action action)
        {
            return Share(action, (int)ToolbarItemOrder.Default, ToolbarItemOrder.Default);
        }

        public static ToolbarItem Share(System.Action action, int priority)
        {
            return Share(action, priority, ToolbarItemOrder.Default);
        }

        /// <summary>
        /// Order and priority come straight from the arguments. Only the text and the glyph differ
        /// from ClearContent.
        /// </summary>
        public static ToolbarItem Share(System.Action action, int priority, ToolbarItemOrder toolbarItemOrder)
        {
            var share = new ToolbarItem
            {
                Text = Properties.Resources.Share,
                IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF497"),
                Command = new Command(() =>
                {
                    action?.Invoke();
                }),
                Order = toolbarItemOrder,
                Priority = priority
            };

            return share;
        }
        #endregion

        #region Clear
        public static ToolbarItem ClearContent(System.Action action)
        {
            // With only an action given, both the order and the priority fall back to
            // ToolbarItemOrder.Default.
            return ClearContent(action, (int)ToolbarItemOrder.Default, ToolbarItemOrder.Default);
        }

        public static ToolbarItem ClearContent(System.Action action, int priority)
        {
            return ClearContent(action, priority, ToolbarItemOrder.Default);
        }

        public static ToolbarItem ClearContent(System.Action action, ToolbarItemOrder toolbarItemOrder)
        {
            return ClearContent(action, (int)ToolbarItemOrder.Default, toolbarItemOrder);
        }

        public static ToolbarItem ClearContent(System.Action action, int priority, ToolbarItemOrder toolbarItemOrder)
        {
            var clearContent = new ToolbarItem
            {
                Text = Properties.Resources.Clear,
                IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF156"),
                Command = new Command(() =>
                {
                    action?.Invoke();
                }),
                Order = toolbarItemOrder,
                Priority = priority
            };

            return clearContent;
        }
        #endregion

        #region More
        /// <summary>
        /// More and DeleteRegistration have empty text, so they show only an icon. Both are fixed
        /// to ToolbarItemOrder.Primary and set no Priority, so the ToolbarItem default applies.
        /// </summary>
        public static ToolbarItem More(System.Action action)
        {
            var more = new ToolbarItem
            {
                Text = string.Empty,
                IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF1D9"),
                Command = new Command(() =>
                {
                    action?.Invoke();
                }),
                Order = ToolbarItemOrder.Primary
            };

            return more;
        }
        #endregion

        #region DeleteRegistration
        /// <summary>
        /// Built the same way as More apart from the glyph. There is no overload for order or
        /// priority.
        /// </summary>
        public static ToolbarItem DeleteRegistration(System.Action action)
        {
            var deleteRegistration = new ToolbarItem
            {
                Text = string.Empty,
                IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF1C0"),
                Command = new Command(() =>
                {
                    action?.Invoke();
                }),
                Order = ToolbarItemOrder.Primary
            };

            return deleteRegistration;
        }
        #endregion
    }
}
