/*
 * Connects the orbit editor's tab controls to a shared unsaved-change handler and to input
 * validation. Each listed value change, plus any row added to or removed from the layer list,
 * calls markUnsavedHandler. Four text inputs also get range or format validators. Each call
 * subscribes a fresh set of handlers, so calling it twice for one TabsManager doubles every
 * notification.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WinFormsParallaxEditor.UI;

namespace WinFormsParallaxEditor.EngineOrbit
{
    public static class OrbitEditorEventBinder
    {
        public static void BindProjectChangeTrackingEvents(TabsManager tabsManager, EventHandler markUnsavedHandler)
        {
            // Control-specific handlers
            tabsManager.SceneColorInput.TextChanged += markUnsavedHandler;
            tabsManager.FovTrackbar.ValueChanged += markUnsavedHandler;
            tabsManager.XFactorInput.TextChanged += markUnsavedHandler;
            tabsManager.YFactorInput.TextChanged += markUnsavedHandler;
            tabsManager.XLimitInput.TextChanged += markUnsavedHandler;
            tabsManager.YLimitInput.TextChanged += markUnsavedHandler;
            tabsManager.SmoothingFactorInput.TextChanged += markUnsavedHandler;
            tabsManager.AutoResetCameraCheckbox.CheckedChanged += markUnsavedHandler;
            tabsManager.OrbitCheckBox.CheckedChanged += markUnsavedHandler;
            // ControlAdded and ControlRemoved pass ControlEventArgs, so a lambda adapts them to
            // the EventHandler signature. Error rows added by LayerManager also count as a change.
            tabsManager.LayerList.ControlAdded += (s, e) => markUnsavedHandler(s, EventArgs.Empty);
            tabsManager.LayerList.ControlRemoved += (s, e) => markUnsavedHandler(s, EventArgs.Empty);
            tabsManager.OrbitComboBox.SelectedIndexChanged += markUnsavedHandler;
            tabsManager.PresetDropdown.SelectedIndexChanged += markUnsavedHandler;
            tabsManager.EaseDropdown.SelectedIndexChanged += markUnsavedHandler;
            tabsManager.CustomCameraCheckBox.CheckedChanged += markUnsavedHandler;
            tabsManager.AnimationSpeedInput.TextChanged += markUnsavedHandler;
            tabsManager.XCustomCameraInput.TextChanged += markUnsavedHandler;
            tabsManager.YCustomCameraInput.TextChanged += markUnsavedHandler;
            tabsManager.ZCustomCameraInput.TextChanged += markUnsavedHandler;
            tabsManager.CustomLayerCheckbox.CheckedChanged += markUnsavedHandler;

            // Wire textbox validation events
            tabsManager.SceneColorInput.TextChanged += (s, e) =>
            {
                // This handler runs after markUnsavedHandler because it was subscribed later. The
                // pattern accepts exactly six hex digits with an optional leading '#': "#1A2b3C"
                // and "1a2b3c" pass, "#fff" fails.
                UIComponents.ValidateTextbox(
                    tabsManager.SceneColorInput,
                    tabsManager.SceneColorInputContainer,
                    text => Regex.IsMatch(text, @"^#?[0-9A-Fa-f]{6}$"),
                    null,
                    false
                );
            };
            tabsManager.XFactorInput.TextChanged += (s, e) =>
            {
                UIComponents.ValidateTextbox(
                    tabsManager.XFactorInput,
                    tabsManager.XFactorInputContainer,
                    null,
                    val => val >= 0.0f && val <= 3.0f,
                    false
                );
            };
            tabsManager.YFactorInput.TextChanged += (s, e) =>
            {
                UIComponents.ValidateTextbox(
                    tabsManager.YFactorInput,
                    tabsManager.YFactorInputContainer,
                    null,
                    val => val >= 0.0f && val <= 3.0f,
                    false
                );
            };
            tabsManager.SmoothingFactorInput.TextChanged += (s, e) =>
            {
                UIComponents.ValidateTextbox(
                    tabsManager.SmoothingFactorInput,
                    tabsManager.SmoothingInputContainer,
                    null,
                    val => val >= 0.1 && val <= 1.0f,
                    false
                );
            };
        }
    }
}
