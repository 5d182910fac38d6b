/*
 * Drives the player selection dialog: the player list arrives through PlayerInfos and becomes one
 * PlayerItem per player in a shared toggle group, the chosen player is remembered from their
 * events, and OnValidatePlayer raises OnPlayerSelected with that player plus the connection fields
 * packed into a PlayerConnectionSettings. The connection-mode dropdown switches the form between a
 * local host, prefilled with this machine's first IPv4 address, and a remote server with fixed
 * defaults. A connection test pings the typed address, falls back to an HTTP GET on socket errors,
 * and resets the button after two seconds.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Interact.Server;
using System.Net;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Interact.UserManagement
{
    /// <summary>
    /// Plain carrier for the values read from the dialog; Port stays the raw text of its field.
    /// </summary>
    public class PlayerConnectionSettings
    {
        public string Host { get; set; }
        
        public string Path { get; set; }
        
        public string Realm { get; set; }
        
        public string Port { get; set; }
        
        public bool UseSecure { get; set; }
        
        public NetworkMode NetworkMode { get; set; }
    }
    
    public class PlayerSelector : MonoBehaviour
    {
        // =========================================================================================
        #region INTERFACE ===========================================================================
        
        [SerializeField] private RectTransform m_dialog;
        
        [SerializeField] private GameObject m_itemPrefab = null;
        
        [SerializeField] private ToggleGroup m_toggleGroup = null;
        
        [SerializeField] private Button m_validateButton = null;
        
        [SerializeField] private Dropdown m_cnxMode = null;
        
        [SerializeField] private InputField m_serverAddress = null;
        
        [SerializeField] private InputField m_serverPort = null;
        
        [SerializeField] private InputField m_serverRealm = null;
        
        [SerializeField] private InputField m_serverLocation = null;
        
        [SerializeField] private Toggle m_serverWss = null;

        [SerializeField] private Button m_pingBtn = null;

        private Text m_pingBtnTxt;
        
        private Image m_pingBtnColor;

        private PlayerInfo[] m_playerInfos = null;
        
        /// <summary>
        /// Set by the last entry that switched on; stays null until the user picks one.
        /// </summary>
        private PlayerInfo m_currentPlayerInfo = null;
        
        public StartServers ServerManager { get; set; }

        public delegate void OnPlayerSelectedDelegate(PlayerInfo p_playerInfo, PlayerConnectionSettings p_settings);
        public event OnPlayerSelectedDelegate OnPlayerSelected;

        /// <summary>
        /// Write-only; each assignment instantiates a new set of entries.
        /// </summary>
        public PlayerInfo[] PlayerInfos
        {
            set
            {
                m_playerInfos = value;
                RefreshList();
            }
        }

        #endregion Interface ========================================================================
        // =========================================================================================
        #region MONO ================================================================================
        void Start()
        {
            m_currentPlayerInfo = null;
            m_pingBtnTxt = m_pingBtn.GetComponentInChildren<Text>();
            // GetComponentInChildren checks the button itself first, so its own Image, if it has
            // one, is the one tinted.
            m_pingBtnColor = m_pingBtn.GetComponentInChildren<Image>();
            
            //init the serverAddress display
            CnxModeChanged();
        }

        private void RefreshList()
        {
            // Sorted by the same name each entry shows, label text or else GameObject name, so the
            // list order matches what is displayed.
            foreach (var playerInfo in m_playerInfos.OrderBy((p_info) => p_info.PlayerLabel != null ? p_info.PlayerLabel.Text
                                                                                                    : p_info.gameObject.name))
            {
                // we load the item inside the toggle pool
                var item = Instantiate(m_itemPrefab, m_toggleGroup.transform).GetComponent<PlayerItem>();
                // PlayerInfo is set before SetGroup, so the entry is filled first and then forced
                // off when joining the group.
                item.PlayerInfo = playerInfo;
                item.SetGroup(m_toggleGroup);
                item.OnUserSelected += ItemSelected;
            }
        }
        private void OnGUI()
        {
            // Runs on every GUI event, keeping Validate enabled only while some toggle in the
            // group is on.
            m_validateButton.interactable = m_toggleGroup.ActiveToggles().Count() != 0;
        }
        #endregion Mono =============================================================================
        // =========================================================================================
        #region PROCESS =============================================================================
        public void OnValidatePlayer()
        {
            // Dropdown index 0 is host and 1 is client; any other index throws before the event is
            // raised.
            var mode = m_cnxMode.value switch
            {
                0 => NetworkMode.HOST,
                1 => NetworkMode.CLIENT,
                _ => throw new ArgumentOutOfRangeException()
            };

            var settings = new PlayerConnectionSettings
            {
                Realm = m_serverRealm.text,
                Host = m_serverAddress.text,
                Port = m_serverPort.text,
                NetworkMode = mode,
                Path = m_serverLocation.text,
                UseSecure = m_serverWss.isOn
            };

            OnPlayerSelected?.Invoke(m_currentPlayerInfo, settings);
        }

        private void ItemSelected(object p_item, PlayerInfo p_playerInfo)
        {
            m_currentPlayerInfo = p_playerInfo;
        }

        public void ExpandPopUp()
        {
            // Only the height changes, 650 when expanded and 520 when collapsed, keeping the
            // current width.
            m_dialog.sizeDelta = new Vector2(m_dialog.sizeDelta.x, 650f);
        }

        public void CollapsePopUp()
        {
            m_dialog.sizeDelta = new Vector2(m_dialog.sizeDelta.x, 520f);
        }
        
        //on dropdown change, when selecting network mode
        public void CnxModeChanged()
        {
            var addresses = new List<string>();
            // Resolves this machine's own name to get its addresses; only IPv4 entries are kept
            // below.
            var address = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

            foreach (var i in address)
                if (i.AddressFamily == AddressFamily.InterNetwork)
                    addresses.Add(i.ToString());

            // interact local
            if (m_cnxMode.value == 0)
            {
                // Requires at least one IPv4 address; with none, indexing the empty list throws.
                m_serverAddress.text = addresses[0];
                m_serverPort.gameObject.SetActive(true);
                m_serverWss.gameObject.SetActive(false);
            }

            // interact distant
            if (m_cnxMode.value == 1)
            {
                // Remote mode overwrites address and realm with fixed defaults and swaps the port
                // field for the secure toggle.
                m_serverAddress.text = "demo.interactserver.example";
                m_serverRealm.text = "demo1";
                m_serverPort.gameObject.SetActive(false);
                m_serverWss.gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Shared by all instances and reused on every ping.
        /// </summary>
        private static readonly WaitForSeconds s_shortWait = new WaitForSeconds(0.001f);

        private static readonly WaitForSeconds s_longWait = new WaitForSeconds(2);
        
        public void PingServer()
        {
            m_pingBtnTxt.text = "Pinging server";
            StartCoroutine(PingBtnUpdate());
        }
        
        IEnumerator GetRequest(string p_uri)
        {
            using (UnityWebRequest l_webRequest = UnityWebRequest.Get(p_uri))
            {
                // Request and wait for the desired page.
                yield return l_webRequest.SendWebRequest();

                string[] l_pages = p_uri.Split('/');
                int l_page = l_pages.Length - 1;

                // Both connection and HTTP protocol errors count as an invalid address; any other
                // completed result counts as success.
                if (l_webRequest.result == UnityWebRequest.Result.ConnectionError || l_webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    m_pingBtnTxt.text = "Invalid address";
                    m_pingBtnColor.color = Color.red;
                    Debug.LogError(l_pages[l_page] + ": Error: " + l_webRequest.error);
                }
                else
                {
                    m_pingBtnTxt.text = "Successful";
                    m_pingBtnColor.color = Color.green;
                    Debug.Log(l_pages[l_page] + ":\nReceived: " + l_webRequest.downloadHandler.text);
                }
            }
        }

        private IEnumerator PingBtnUpdate()
        {
            // The short wait yields at least one frame so the new label can be drawn before the
            // blocking ping call.
            yield return s_shortWait;
            using (var pingRunner = new System.Net.NetworkInformation.Ping())
            {
                // Send blocks the main thread for up to this many milliseconds waiting for a
                // reply.
                const int l_timeout = 1000;

                try
                {
                    //Ping
                    PingReply pingReply = pingRunner.Send(m_serverAddress.text, l_timeout);

                    // Check ping reply
                    if (pingReply?.Status == IPStatus.Success)
                    {
                        m_pingBtnTxt.text = "Successful";
                        m_pingBtnColor.color = Color.green;
                    }
                    else
                    {
                        m_pingBtnTxt.text = "Failed";
                        m_pingBtnColor.color = Color.red;
                    }
                }
                catch (PingException pingError)
                {
                    Debug.Log("Error : " + pingError.Message);
                    m_pingBtnTxt.text = "Failed";
                    m_pingBtnColor.color = Color.red;
                }
                catch (SocketException socketError)
                {
                    Debug.Log("Error : " + socketError.Message);
                    // A socket error falls back to an HTTP GET on the same address, run as its own
                    // coroutine, so its result can land before or after the reset below.
                    StartCoroutine(GetRequest("http://" + m_serverAddress.text));
                }
            }

            // After two seconds the button returns to its idle text and white colour whatever the
            // outcome.
            yield return s_longWait;
            m_pingBtnTxt.text = "Test connection";
            m_pingBtnColor.color = Color.white;
        }
        #endregion Process ==========================================================================
    }
}
