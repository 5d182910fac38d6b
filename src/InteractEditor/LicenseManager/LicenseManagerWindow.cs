/*
 * A Unity editor window that lets the user activate, inspect, update and release a license in
 * three modes: online nodelock by product key, offline nodelock through exported request files and
 * imported response files, and floating through a server and port. OnEnable builds the interface
 * from a UXML asset, wires every button and field, then chooses the first page from the state of
 * the shared InteractLicenseManager service. Three pages (mode choice, activator, license info)
 * are switched by the Navigate methods, which toggle display styles. Feedback reaches the screen
 * by assigning the public string fields, which bound labels mirror. After a successful activation
 * or release, the settings are written with SaveInfoToXML before navigating.
 */
using System.Threading.Tasks;
using System.IO;
using System;
using LicenseManager.Core;
using UnityEngine;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;
using Interact.LicenseManager;
using System.Text.RegularExpressions;

namespace InteractEditor.LicenseManager
{
	public class LicenseManagerWindow : EditorWindow
	{
        /// <summary>
        /// SessionState key marking whether the window has already been enabled in this editor
        /// session; SessionState values survive domain reloads but not an editor restart.
        /// </summary>
        private const string FIRST_LAUNCH = "m_firstManagerLaunch";

        private VisualElement m_root;
        private VisualTreeAsset m_visualTreeAsset;
        private LicenseBase m_license;
        private LicenseBase.LicenseMode m_licenseMode;

        private static string BUILD_VERSION = "2026.03.02";

        /// <summary>
        /// Path chosen for the last successful activation request; set by
        /// Mode1GenerateRequestButtonClicked and read by OpenSavedFileLocation, whose button stays
        /// disabled until this is set.
        /// </summary>
        private string m_savedFilePath;

        // ERROR MESSAGE
        public string ErrorMessage;

        // LICENSE INFOS
        public string LicenseNameInfo;
        /// <summary>
        /// These four fields and LicenseNameInfo above are filled by SetLicenseInfo from the
        /// service's license definition and shown through bound labels.
        /// </summary>
        public string LicenseEmailInfo;
        public string LicenseCompanyInfo;
        public string LicenseExpirationInfo;
        public string LicenseRemainingInfo;

        // ADMIN VIEW
        private VisualElement m_adminFrame;
        private VisualElement m_greyOutFrame;
        private Label m_bannerAdminNotice;
        private Button m_closeAdminFrameButton;

        // VERSION
        private Label m_interactVersion;

        // LICENSE MODE PAGE
        private VisualElement m_licenseModeChoicePage;

        private Button m_nodelockOnlineModeButton;
        private Button m_nodelockOfflineModeButton;
        private Button m_floatingModeButton;

        // LICENCE ACTIVATOR PAGES
        private VisualElement m_licenseActivatorPage;

        private VisualElement m_mode0Activator;
        private VisualElement m_mode1Activator;
        private VisualElement m_mode2Activator;

        private Label m_activatorErrorFeedback;
        private Button m_backToChoiceButton;

        // NODELOCK ONLINE ACTIVATOR
        private TextField m_mode0ProductKeyField;
        private Button m_mode0SubmitButton;

        // OFFLINE ACTIVATOR
        private TextField m_mode1ProductKeyField;
        private Button m_mode1SubmitButton;
        private Button m_mode1GenerateRequestButton;
        private Button m_mode1ImportResponseButton;
        private Button m_mode1OpenActivationFolderButton;

        // FLOATING ACTIVATOR
        private TextField m_mode2ServerField;
        private TextField m_mode2PortField;
        private Label m_mode2ContactingServerLabel;
        private Button m_mode2SubmitButton;

        // LICENSE INFO PAGE
        private VisualElement m_licenseInfoPage;

        private Label m_licenseNameInfoLabel;
        private Label m_licenseEmailInfoLabel;
        private Label m_licenseCompanyInfoLabel;
        private Label m_licenseExpirationInfoLabel;
        private Label m_licenseRemainingInfoLabel;

        private Label m_infoErrorFeedback;

        private VisualElement m_activatedNotValidWarning;
        private VisualElement m_licenseActivatedInfo;

        // INFO HEADERS
        private VisualElement m_mode0InfoHeader;
        private VisualElement m_mode0InfoFooter;

        // NODELOCK ONLINE BUTTONS HANDLERS
        private Button m_mode0UpdateButton;
        private Button m_mode0DeactivateButton;

        // OFFLINE INFOS BUTTONS
        private VisualElement m_mode1InfoHeader;
        private VisualElement m_mode1InfoFooter;

        private Button m_mode1GenerateDeactivationButton;
        private Button m_mode1GenerateUpdateButton;
        private Button m_mode1ImportUpdateButton;

        // FLOATING INFOS BUTTONS
        private VisualElement m_mode2InfoHeader;
        private VisualElement m_mode2InfoFooter;

        private Button m_mode2ReleaseButton;

        /// <summary>
        /// GetWindow reuses an open instance or creates one; giving minSize and maxSize the same
        /// value fixes the window at 600 by 500.
        /// </summary>
        public static void OpenEmbeddedLicenseManager()
		{
            LicenseManagerWindow wnd = GetWindow<LicenseManagerWindow>();
            wnd.titleContent = new GUIContent("License Manager");
            wnd.minSize = new Vector2(600, 500);
            wnd.maxSize = new Vector2(600, 500);
        }

        /// <summary>
        /// Runs on every enable, including after domain reloads. Each element name queried below
        /// must exist in the UXML, because handlers are attached to the results without null
        /// checks.
        /// </summary>
        private async void OnEnable()
        {
            m_root = rootVisualElement;

            // BIND VARIABLES
            m_visualTreeAsset = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>("Assets/INTERACT/00_CORE//Editor/License/LicenseManagerWindow.uxml");
            // CloneTree must run before any Q lookup, since the queried elements only exist under
            // m_root once the asset is cloned into it.
            m_visualTreeAsset.CloneTree(m_root);

            m_adminFrame = m_root.Q<VisualElement>("AdminFrame");
            m_closeAdminFrameButton = m_root.Q<Button>("CloseAdminFrameButton");
            m_closeAdminFrameButton.clicked += HideAdminWarningFrame;
            m_bannerAdminNotice = m_root.Q<Label>("BannerAdminNotice");
            m_greyOutFrame = m_root.Q<VisualElement>("GreyOutFrame");

            m_interactVersion = m_root.Q<Label>("InteractVersion");
            m_interactVersion.text = BUILD_VERSION;

            m_licenseModeChoicePage = m_root.Q<VisualElement>("LicenseModeChoicePage");
            m_nodelockOnlineModeButton = m_root.Q<Button>("NodeLockOnlineModeButton");
            m_nodelockOnlineModeButton.clicked += NavigateToMode0ActivatorPage;
            m_nodelockOfflineModeButton = m_root.Q<Button>("NodeLockOfflineModeButton");
            m_nodelockOfflineModeButton.clicked += NavigateToMode1ActivatorPage;
            m_floatingModeButton = m_root.Q<Button>("FloatingModeButton");
            m_floatingModeButton.clicked += NavigateToMode2ActivatorPage;

            // MODE 0 ACTIVATOR
            m_licenseActivatorPage = m_root.Q<VisualElement>("LicenseActivatorPage");

            m_mode0Activator = m_root.Q<VisualElement>("Mode0Activator");
            m_mode0ProductKeyField = m_root.Q<TextField>("Mode0ProductKeyField");
            // Submit buttons start disabled and are only enabled by these value-changed callbacks
            // when the trimmed text matches the expected key or port pattern.
            m_mode0ProductKeyField.RegisterValueChangedCallback(SetMode0SubmitButtonClickability);
            m_mode0SubmitButton = m_root.Q<Button>("Mode0SubmitButton");
            m_mode0SubmitButton.clicked += Mode0SubmitButtonClicked;
            m_mode0SubmitButton.SetEnabled(false);

            // MODE 1 ACTIVATOR
            m_mode1Activator = m_root.Q<VisualElement>("Mode1Activator");
            m_mode1ProductKeyField = m_root.Q<TextField>("Mode1ProductKeyField");
            m_mode1ProductKeyField.RegisterValueChangedCallback(SetMode1SubmitButtonClickability);
            m_mode1SubmitButton = m_root.Q<Button>("Mode1SubmitButton");
            m_mode1SubmitButton.clicked += Mode1SubmitButtonClicked;
            m_mode1SubmitButton.SetEnabled(false);
            m_mode1GenerateRequestButton = m_root.Q<Button>("Mode1GenerateRequestButton");
            m_mode1GenerateRequestButton.clicked += Mode1GenerateRequestButtonClicked;
            m_mode1ImportResponseButton = m_root.Q<Button>("Mode1ImportResponseButton");
            m_mode1ImportResponseButton.clicked += Mode1ImportResponseButtonClicked;
            m_mode1OpenActivationFolderButton = m_root.Q<Button>("Mode1OpenActivationFolderButton");
            m_mode1OpenActivationFolderButton.clicked += OpenSavedFileLocation;
            // Disabled until an activation request has been saved, because OpenSavedFileLocation
            // needs m_savedFilePath.
            m_mode1OpenActivationFolderButton.SetEnabled(false);

            // MODE 2 ACTIVATOR
            m_mode2Activator = m_root.Q<VisualElement>("Mode2Activator");
            m_mode2ServerField = m_root.Q<TextField>("Mode2ServerField");
            m_mode2PortField = m_root.Q<TextField>("Mode2PortField");
            // Only the port field is validated for the floating submit button; the server text is
            // not checked before submitting.
            m_mode2PortField.RegisterValueChangedCallback(SetMode2SubmitButtonClickability);
            m_mode2SubmitButton = m_root.Q<Button>("Mode2SubmitButton");
            m_mode2SubmitButton.clicked += Mode2SubmitButtonClicked;
            m_mode2SubmitButton.SetEnabled(false);

            m_activatorErrorFeedback = m_root.Q<Label>("ActivatorErrorFeedback");
            m_mode2ContactingServerLabel = m_root.Q<Label>("Mode2ContactingServerLabel");
            m_backToChoiceButton = m_root.Q<Button>("BackToChoiceButton");
            m_backToChoiceButton.clicked += NavigateToChoicePage;

            // LICENSE INFO PAGE
            m_licenseInfoPage = m_root.Q<VisualElement>("LicenseInfoPage");

            // INFO HEADERS
            m_mode0InfoHeader = m_root.Q<VisualElement>("Mode0InfoHeader");
            m_mode0InfoFooter = m_root.Q<VisualElement>("Mode0InfoFooter");

            // NODELOCK ONLINE
            m_mode0UpdateButton = m_root.Q<Button>("Mode0UpdateButton");
            m_mode0UpdateButton.clicked += Mode0UpdateLicense;
            m_mode0DeactivateButton = m_root.Q<Button>("Mode0DeactivateButton");
            m_mode0DeactivateButton.clicked += Mode0DeactivateLicense;

            // OFFLINE INFOS BUTTONS
            m_mode1InfoHeader = m_root.Q<VisualElement>("Mode1InfoHeader");
            m_mode1InfoFooter = m_root.Q<VisualElement>("Mode1InfoFooter");

            m_mode1GenerateDeactivationButton = m_root.Q<Button>("Mode1GenerateDeactivationButton");
            m_mode1GenerateDeactivationButton.clicked += Mode1GenerateDeactivationButtonClicked;
            m_mode1GenerateUpdateButton = m_root.Q<Button>("Mode1GenerateUpdateButton");
            m_mode1GenerateUpdateButton.clicked += Mode1GenerateUpdateButtonClicked;
            m_mode1ImportUpdateButton = m_root.Q<Button>("Mode1ImportUpdateButton");
            m_mode1ImportUpdateButton.clicked += Mode1ImportUpdateButtonClicked;

            // FLOATING
            m_mode2InfoHeader = m_root.Q<VisualElement>("Mode2InfoHeader");
            m_mode2InfoFooter = m_root.Q<VisualElement>("Mode2InfoFooter");
            m_mode2ReleaseButton = m_root.Q<Button>("Mode2ReleaseButton");
            m_mode2ReleaseButton.clicked += Mode2ReleaseLicense;

            m_licenseNameInfoLabel = m_root.Q<Label>("LicenseNameInfo");
            m_licenseEmailInfoLabel = m_root.Q<Label>("LicenseEmailInfo");
            m_licenseCompanyInfoLabel = m_root.Q<Label>("LicenseCompanyInfo");
            m_licenseExpirationInfoLabel = m_root.Q<Label>("LicenseExpirationInfo");
            m_licenseRemainingInfoLabel = m_root.Q<Label>("LicenseRemainingInfo");

            m_infoErrorFeedback = m_root.Q<Label>("InfoErrorFeedback");

            m_activatedNotValidWarning = m_root.Q<VisualElement>("LicenseNotValidWarning");
            m_licenseActivatedInfo = m_root.Q<VisualElement>("LicenseActivatedInfo");
            // Hidden at start; SetLicenseInfo shows it when a license is activated but not valid.
            HideElement(m_activatedNotValidWarning);

            // SETUP UI BINDING SO THAT FEEDBACKS ARE UPDATED
            SerializedObject so = new SerializedObject(this);

            m_activatorErrorFeedback.Bind(so);
            m_infoErrorFeedback.Bind(so);
            m_licenseNameInfoLabel.Bind(so);
            m_licenseEmailInfoLabel.Bind(so);
            m_licenseCompanyInfoLabel.Bind(so);
            m_licenseExpirationInfoLabel.Bind(so);
            m_licenseRemainingInfoLabel.Bind(so);

            // The default of true means the first enable in a session only clears the flag and
            // skips the reload; every later enable awaits ReloadConfigAndRefresh before reading
            // the license state.
            if (SessionState.GetBool(FIRST_LAUNCH, true))
            {
                // The first time Unity Editor is loaded post-install. Do not reload license if no license is set.
                SessionState.SetBool(FIRST_LAUNCH, false);
            }
            else
            {
                await InteractLicenseManager.Instance.ReloadConfigAndRefresh();
            }

            // An activated license opens the info page for its type, with any type other than the
            // two nodelock ones treated as floating; otherwise the choice page is shown, which
            // also disposes the current license.
            if (InteractLicenseManager.Instance.Service.IsLicenseActivated)
            {
                if (InteractLicenseManager.Instance.Service.LicenseType == LicenseType.NodelockOnline)
                {
                    NavigateToLicenseInfoPage(LicenseType.NodelockOnline);
                }
                else if (InteractLicenseManager.Instance.Service.LicenseType == LicenseType.NodelockOffline)
                {
                    NavigateToLicenseInfoPage(LicenseType.NodelockOffline);
                }
                else
                {
                    NavigateToLicenseInfoPage(LicenseType.Floating);
                }
            }
            else
            {
                NavigateToChoicePage();
            }

            // When an admin manages the license, the admin frame, banner and grey-out overlay are
            // shown together; the close button later hides only the admin frame, so the banner and
            // overlay stay.
            if (InteractLicenseManager.Instance.IsLicenseManagedByAdmin)
            {
                m_adminFrame.style.display = DisplayStyle.Flex;
                m_bannerAdminNotice.style.display = DisplayStyle.Flex;
                m_greyOutFrame.style.display = DisplayStyle.Flex;
            }
            else
            {
                m_adminFrame.style.display = DisplayStyle.None;
                m_bannerAdminNotice.style.display = DisplayStyle.None;
                m_greyOutFrame.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Disposes the service's current license before showing the mode list, so returning here
        /// from an activator page or after a release drops the in-memory license state.
        /// </summary>
        void NavigateToChoicePage()
        {
            InteractLicenseManager.Instance.DisposeLicense();
            ResetErrorMessage();

            ShowElement(m_licenseModeChoicePage);
            HideElement(m_licenseActivatorPage);
            HideElement(m_licenseInfoPage);
        }

        /// <summary>
        /// Shows the activator page and exactly one of the three activator panels for the given
        /// type; error text from an earlier page is cleared first.
        /// </summary>
        void NavigateToActivatorPage(LicenseType p_licenseType)
        {
            ResetErrorMessage();

            HideElement(m_licenseModeChoicePage);
            ShowElement(m_licenseActivatorPage);
            HideElement(m_licenseInfoPage);

            switch (p_licenseType)
            {
                case LicenseType.NodelockOnline:
                    ShowElement(m_mode0Activator);
                    HideElement(m_mode1Activator);
                    HideElement(m_mode2Activator);
                    break;
                case LicenseType.NodelockOffline:
                    HideElement(m_mode0Activator);
                    ShowElement(m_mode1Activator);
                    HideElement(m_mode2Activator);

                    // For offline mode, a key already known to the service is put back into the
                    // field and the request and import buttons are enabled; with no key (null or
                    // empty) both stay disabled until Mode1SubmitButtonClicked saves one.
                    string key = InteractLicenseManager.Instance.Service.GetLicenseKey();
                    if (!String.IsNullOrEmpty(key))
                    {
                        m_mode1ProductKeyField.value = key;
                        m_mode1GenerateRequestButton.SetEnabled(true);
                        m_mode1ImportResponseButton.SetEnabled(true);
                    }
                    else
                    {
                        m_mode1GenerateRequestButton.SetEnabled(false);
                        m_mode1ImportResponseButton.SetEnabled(false);
                    }
                    break;
                case LicenseType.Floating:
                    HideElement(m_mode0Activator);
                    HideElement(m_mode1Activator);
                    ShowElement(m_mode2Activator);
                    break;
            }
        }

        /// <summary>
        /// Shows the info page with the header and footer of the given type only, then refreshes
        /// the bound license fields through SetLicenseInfo.
        /// </summary>
        void NavigateToLicenseInfoPage(LicenseType p_licenseType)
        {
            ResetErrorMessage();

            HideElement(m_licenseModeChoicePage);
            HideElement(m_licenseActivatorPage);
            ShowElement(m_licenseInfoPage);

            switch (p_licenseType)
            {
                case LicenseType.NodelockOnline:
                    ShowElement(m_mode0InfoHeader);
                    ShowElement(m_mode0InfoFooter);
                    HideElement(m_mode1InfoFooter);
                    HideElement(m_mode1InfoHeader);
                    HideElement(m_mode2InfoHeader);
                    HideElement(m_mode2InfoFooter);
                    break;
                case LicenseType.NodelockOffline:
                    HideElement(m_mode0InfoHeader);
                    HideElement(m_mode0InfoFooter);
                    ShowElement(m_mode1InfoHeader);
                    ShowElement(m_mode1InfoFooter);
                    HideElement(m_mode2InfoHeader);
                    HideElement(m_mode2InfoFooter);
                    break;
                case LicenseType.Floating:
                    HideElement(m_mode0InfoHeader);
                    HideElement(m_mode0InfoFooter);
                    HideElement(m_mode1InfoHeader);
                    HideElement(m_mode1InfoFooter);
                    ShowElement(m_mode2InfoHeader);
                    ShowElement(m_mode2InfoFooter);
                    break;
            }

            SetLicenseInfo();
        }

        /// <summary>
        /// Init must run before CheckLicense so the check uses the online nodelock type; if a valid
        /// license is already present, the activator step is skipped and settings are saved before
        /// showing the info page.
        /// </summary>
        void NavigateToMode0ActivatorPage()
        {
            InteractLicenseManager.Instance.Service.Init(LicenseType.NodelockOnline);
            InteractLicenseManager.Instance.Service.CheckLicense();

            if (InteractLicenseManager.Instance.Service.IsLicenseValid)
            {
                SaveInfoToXML();
                NavigateToLicenseInfoPage(InteractLicenseManager.Instance.Service.LicenseType);
            }
            else
            {
                NavigateToActivatorPage(LicenseType.NodelockOnline);
            }
        }

        /// <summary>
        /// Same sequence as the online case, but for offline nodelock; a valid license goes
        /// straight to the info page.
        /// </summary>
        void NavigateToMode1ActivatorPage()
        {
            InteractLicenseManager.Instance.Service.Init(LicenseType.NodelockOffline);
            InteractLicenseManager.Instance.Service.CheckLicense();

            if (InteractLicenseManager.Instance.Service.IsLicenseValid)
            {
                SaveInfoToXML();
                NavigateToLicenseInfoPage(InteractLicenseManager.Instance.Service.LicenseType);
            }
            else
            {
                NavigateToActivatorPage(LicenseType.NodelockOffline);
            }
        }

        /// <summary>
        /// Floating mode initialises the service but runs no license check, so this always opens
        /// the floating activator panel.
        /// </summary>
        void NavigateToMode2ActivatorPage()
        {
            InteractLicenseManager.Instance.Service.Init(LicenseType.Floating);
            NavigateToActivatorPage(LicenseType.Floating);
        }

        void ShowElement(VisualElement p_element)
        {
            p_element.style.display = DisplayStyle.Flex;
        }

        void HideElement(VisualElement p_element)
        {
            p_element.style.display = DisplayStyle.None;
        }

        void Mode0SubmitButtonClicked()
        {
            // The field is trimmed again here because the clickability check trimmed only for
            // matching and left the field value unchanged.
            string key = m_mode0ProductKeyField.text.Trim();
            ActivateProduct(key);
            return;
        }

        /// <summary>
        /// Both branches refresh the info fields; on failure SetErrorMessage runs after
        /// SetLicenseInfo because SetLicenseInfo may reset the error text, which would otherwise
        /// wipe the new message.
        /// </summary>
        async void Mode0UpdateLicense()
        {
            if (InteractLicenseManager.Instance.Service.CheckGenuineOnline())
            {
                SetLicenseInfo();
            }
            else
            {
                SetLicenseInfo();
                SetErrorMessage();
            }

            // The update button is disabled for ten seconds after every check, successful or not,
            // so repeated clicks cannot trigger back-to-back online checks.
            m_mode0UpdateButton.SetEnabled(false);
            await Task.Delay(10000);
            m_mode0UpdateButton.SetEnabled(true);
        }

        void Mode0DeactivateLicense()
        {
            // Nothing happens if the user picks Cancel. After a successful deactivation the
            // settings are saved, and the choice page is shown only if that save succeeds; on a
            // failed save, SaveInfoToXML's message stays visible.
            if (EditorUtility.DisplayDialog("[INTERACT] Nodelock license", "Do you really want to deactivate your nodelock license? The key you used won't be saved.", "Yes", "Cancel"))
            {
                if (InteractLicenseManager.Instance.Service.DeactivateNodelockOnlineLicense())
                {
                    if (SaveInfoToXML())
                    {
                        NavigateToChoicePage();
                    }
                }
                else
                {
                    SetErrorMessage();
                }
            }
        }

        /// <summary>
        /// Saving the product key is the gate for the offline flow: the request and import buttons
        /// are enabled only when SaveProductKey returns true, and disabled with an error otherwise.
        /// </summary>
        void Mode1SubmitButtonClicked()
        {
            string key = m_mode1ProductKeyField.text.Trim();

            if (InteractLicenseManager.Instance.Service.SaveProductKey(key))
            {
                m_mode1GenerateRequestButton.SetEnabled(true);
                m_mode1ImportResponseButton.SetEnabled(true);
            }
            else
            {
                m_mode1GenerateRequestButton.SetEnabled(false);
                m_mode1ImportResponseButton.SetEnabled(false);
                SetErrorMessage();
            }
        }

        void Mode1GenerateRequestButtonClicked()
        {
            // SaveFilePanel returns the full path chosen by the user, or an empty string if the
            // dialog is cancelled; that value is passed on to the service unchanged.
            string directoryPath = EditorUtility.SaveFilePanel("Save activation request file", Environment.GetFolderPath(Environment.SpecialFolder.Personal), "InteractActivationRequest", "xml");

            if (InteractLicenseManager.Instance.Service.GenerateActivationRequest(directoryPath))
            {
                m_savedFilePath = directoryPath;
                m_mode1OpenActivationFolderButton.SetEnabled(true);
            }
            else
            {
                SetErrorMessage();
            }
        }

        void Mode1ImportResponseButtonClicked()
        {
            // The chosen response file is wrapped in FileActivation and goes through the offline
            // ActivateProduct overload, which opens the offline info page on success.
            string path = EditorUtility.OpenFilePanelWithFilters("Load activation response", Environment.GetFolderPath(Environment.SpecialFolder.Personal), new string[] { "XML files", "xml" });
            ActivateProduct(new FileActivation(path));
        }

        void Mode1GenerateDeactivationButtonClicked()
        {
            // Deactivation writes a deactivation request to the chosen path; on success the
            // settings are saved and the choice page is shown, as in the online deactivation flow.
            string directoryPath = EditorUtility.SaveFilePanel("Save deactivation request file", Environment.GetFolderPath(Environment.SpecialFolder.Personal), "InteractDeactivationRequest", "xml");

            if (InteractLicenseManager.Instance.Service.DeactivateNodelockOfflineLicense(directoryPath))
            {
                if (SaveInfoToXML())
                {
                    NavigateToChoicePage();
                }
            }
            else
            {
                SetErrorMessage();
            }
        }

        void Mode1GenerateUpdateButtonClicked()
        {
            // An update request is produced with the same GenerateActivationRequest call as the
            // initial activation; unlike that flow, the path is not remembered and the open-folder
            // button is left unchanged.
            string directoryPath = EditorUtility.SaveFilePanel("Save update request file", Environment.GetFolderPath(Environment.SpecialFolder.Personal), "InteractUpdateRequest", "xml");

            if (!InteractLicenseManager.Instance.Service.GenerateActivationRequest(directoryPath))
            {
                SetErrorMessage();
            }
        }

        void Mode1ImportUpdateButtonClicked()
        {
            string path = EditorUtility.OpenFilePanelWithFilters("Load update response", Environment.GetFolderPath(Environment.SpecialFolder.Personal), new string[] { "XML files", "xml" });
            ActivateProduct(new FileActivation(path));
        }

        /// <summary>
        /// While waiting for the server, the contacting label is shown and the submit button is
        /// disabled; both are restored once the activation task completes.
        /// </summary>
        async void Mode2SubmitButtonClicked()
        {
            string server = m_mode2ServerField.text.Trim();
            string port = m_mode2PortField.text.Trim();

            ResetErrorMessage();

            ShowElement(m_mode2ContactingServerLabel);
            m_mode2SubmitButton.SetEnabled(false);
            await ActivateProduct(server, port);
            m_mode2SubmitButton.SetEnabled(true);
            HideElement(m_mode2ContactingServerLabel);
        }

        void Mode2ReleaseLicense()
        {
            // Releasing follows the same confirm, deactivate, save, navigate order as the nodelock
            // deactivation methods.
            if (EditorUtility.DisplayDialog("[INTERACT] Floating license", "Do you really want to release your floating license? The server and port information might be lost.", "Yes", "Cancel"))
            {
                if (InteractLicenseManager.Instance.Service.DeactivateFloatingLicense())
                {
                    if (SaveInfoToXML())
                    {
                        NavigateToChoicePage();
                    }
                }
                else
                {
                    SetErrorMessage();
                }
            }
        }

        void OpenSavedFileLocation()
        {
            // Opens a file dialog at the folder of the last saved request so the user can find it;
            // the file the user picks is ignored.
            EditorUtility.OpenFilePanelWithFilters("Saved file location", Path.GetDirectoryName(m_savedFilePath), new string[] { "XML files", "xml" });
        }

        void CopyEmailToClipboard()
        {
        }

        /// <summary>
        /// Key activation: success saves settings and opens the online nodelock info page,
        /// returning early so the service error is not shown; a failed save stops on the choice of
        /// page and leaves the save error in place.
        /// </summary>
        void ActivateProduct(string p_key)
        {
            InteractLicenseManager.Instance.Service.ActivateProduct(p_key);

            if (InteractLicenseManager.Instance.Service.IsLicenseActivated)
            {
                if (SaveInfoToXML())
                {
                    NavigateToLicenseInfoPage(LicenseType.NodelockOnline);
                }
                return;
            }
            SetErrorMessage();
        }

        /// <summary>
        /// File activation follows the same steps as key activation, but opens the offline nodelock
        /// info page.
        /// </summary>
        void ActivateProduct(FileActivation p_fileActivation)
        {
            InteractLicenseManager.Instance.Service.ActivateProduct(p_fileActivation);

            if (InteractLicenseManager.Instance.Service.IsLicenseActivated)
            {
                if (SaveInfoToXML())
                {
                    NavigateToLicenseInfoPage(LicenseType.NodelockOffline);
                }
                return;
            }
            SetErrorMessage();
        }

        /// <summary>
        /// Unlike the other overloads, settings are saved before the activation result is checked,
        /// so the entered server and port are written even when activation fails.
        /// </summary>
        async Task ActivateProduct(string p_server, string p_port)
        {
            await InteractLicenseManager.Instance.Service.ActivateProductAsync(p_server, p_port);

            SaveInfoToXML();

            if (InteractLicenseManager.Instance.Service.IsLicenseActivated)
            {
                NavigateToLicenseInfoPage(LicenseType.Floating);
                return;
            }
            SetErrorMessage();
        }

        /// <summary>
        /// Accepts seven groups of four uppercase letters or digits joined by hyphens, 34
        /// characters in all; lowercase letters fail because the match is case-sensitive.
        /// </summary>
        void SetMode0SubmitButtonClickability(ChangeEvent<string> evt)
        {
            // Regex
            // ^([A-Z0-9]{4}-){6}([A-Z0-9]{4})$
            m_mode0SubmitButton.SetEnabled(Regex.IsMatch(evt.newValue.Trim(), "^([A-Z0-9]{4}-){6}([A-Z0-9]{4})$"));
        }

        /// <summary>
        /// Same key pattern as the online field, applied to the offline key field.
        /// </summary>
        void SetMode1SubmitButtonClickability(ChangeEvent<string> evt)
        {
            // Regex
            // ^([A-Z0-9]{4}-){6}([A-Z0-9]{4})$
            m_mode1SubmitButton.SetEnabled(Regex.IsMatch(evt.newValue.Trim(), "^([A-Z0-9]{4}-){6}([A-Z0-9]{4})$"));
        }

        /// <summary>
        /// Enables floating submit only when the trimmed port is one to five digits, for example 1
        /// to 99999; the value is not range-checked here.
        /// </summary>
        void SetMode2SubmitButtonClickability(ChangeEvent<string> evt)
        {
            // Regex
            m_mode2SubmitButton.SetEnabled(Regex.IsMatch(evt.newValue.Trim(), "^(\\d{1,5})$"));
        }

        /// <summary>
        /// An activated but invalid license shows the warning and hides the normal info block with
        /// the service error; any other state clears the error. The customer and date fields are
        /// filled in both cases.
        /// </summary>
        void SetLicenseInfo()
        {
            // CHECK IF LICENSE IS VALID
            if (InteractLicenseManager.Instance.Service.IsLicenseActivated && !InteractLicenseManager.Instance.Service.IsLicenseValid)
            {
                ShowElement(m_activatedNotValidWarning);
                HideElement(m_licenseActivatedInfo);
                SetErrorMessage();
            }
            else
            {
                HideElement(m_activatedNotValidWarning);
                ShowElement(m_licenseActivatedInfo);
                ResetErrorMessage();
            }

            LicenseBase.LicenseDefinition licenseDefinition = InteractLicenseManager.Instance.Service.LicenseDefinition;

            // CALCULATE INFORMATIONS
            int remainingDays = licenseDefinition.GetValidityTime().RemainingDays;
            LicenseBase.Date endDate = licenseDefinition.EndDate;

            // SET LICENSE INFO
            LicenseNameInfo = licenseDefinition.CustomerName;
            LicenseEmailInfo = licenseDefinition.CustomerEmail;
            LicenseCompanyInfo = licenseDefinition.CustomerCompany;

            // Parts are joined without zero padding, so month 3 and day 7 appear as "3" and "7".
            LicenseExpirationInfo = string.Format("{0} - {1} - {2}", endDate.Year, endDate.Month, endDate.Day);
            LicenseRemainingInfo = (remainingDays >= 0) ? remainingDays.ToString() : "-";
        }

        void SetErrorMessage()
        {
            // Prefixes the service's latest error text with a warning sign; bound labels show it
            // at once.
            ErrorMessage = "⚠ " + InteractLicenseManager.Instance.Service.Error;
        }

        void ResetErrorMessage()
        {
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Builds the settings record from the service's current license type and name plus the
        /// floating server and port fields, even in nodelock modes. Returns false and writes an
        /// error-code message when saving fails, so callers can skip navigation.
        /// </summary>
        bool SaveInfoToXML()
        {
            LicenseType licenseType = InteractLicenseManager.Instance.Service.LicenseType;

            short port;
            // Port text that does not parse as a short, such as an empty field in the nodelock
            // modes, is stored as 0.
            port = short.TryParse(m_mode2PortField.text, out port) ? port : (short)0;

            LicenseBase.LicenseSettings l = new LicenseBase.LicenseSettings();

            l.name = InteractLicenseManager.Instance.Service.LicenseName;
            l.mode = (int)licenseType;
            l.server = m_mode2ServerField.text;
            l.port = port;
            // Settings written from this window are never flagged as admin-only.
            l.adminOnly = false;

            if (!LicenseServiceManager.Instance.SaveXMLSettings(l))
            {
                ErrorMessage = "⚠  Failed to save XML. Error code: " + LicenseServiceManager.Instance.ErrorCode.ToString();
                return false;
            }

            return true;
        }

        void HideAdminWarningFrame()
        {
            // Hides only the admin frame; the banner and grey-out overlay shown with it in
            // OnEnable stay visible.
            m_adminFrame.style.display = DisplayStyle.None;
        }
    }
}
