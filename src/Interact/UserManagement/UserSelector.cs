/*
 * Runs a user-selection dialog. From a set of PlayerInfo objects it builds User entries and one
 * toggle row per user, remembers which row was picked, and on validation raises onPlayerSelected
 * with that user and connection settings read from the form. The connection-mode dropdown switches
 * the form between host mode, prefilled with a local IPv4 address and showing the port field, and
 * client mode, prefilled with a remote host and realm and showing the secure toggle. The ping
 * button tests the typed address with ICMP and falls back to an HTTP request when the ping throws
 * a socket error. Its label and color are reset two seconds after each attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Interact.Server;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Ping = System.Net.NetworkInformation.Ping;

namespace Interact.UserManagement
{
    public class UserSelector : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_dialog;
        [SerializeField]
        private GameObject m_itemPrefab;
        [SerializeField]
        private ToggleGroup m_toggleGroup;
        [SerializeField]
        private Button m_validateButton;
        [SerializeField]
        private Dropdown m_cnxMode;
        [SerializeField]
        private InputField m_serverAddress;
        [SerializeField]
        private InputField m_serverPort;
        [SerializeField]
        private InputField m_serverRealm;
        [SerializeField]
        private InputField m_serverLocation;
        [SerializeField]
        private Toggle m_serverWss;
        [SerializeField]
        private Button m_pingBtn;
        /// <summary>
        /// Both are looked up among the ping button's children in Start.
        /// </summary>
        private Text m_pingBtnTxt;
        private Image m_pingBtnColor;

        public delegate void OnPlayerSelectedDelegate(User p_user, UserConnectionSettings p_settings);

        /// <summary>
        /// Receives the selected user and the settings built in OnValidatePlayer.
        /// </summary>
        public event OnPlayerSelectedDelegate onPlayerSelected;

        private PlayerInfo[] m_playerInfos;
        private User[] m_userList;
        
        /// <summary>
        /// Cleared in Start and set by ItemSelected. It is passed unchanged to onPlayerSelected.
        /// </summary>
        private User m_currentUser;

        public StartServers ServerManager { get; set; }

        public PlayerInfo[] PlayerInfos
        {
            set
            {
                // Each PlayerInfo becomes one User, and the whole list is then turned into rows.
                m_playerInfos = value;
                m_userList
                    = m_playerInfos.Select(p_info =>
                    {
                        User user = User.CreateDefault();
                        // Uses the label's Text when a PlayerLabel is present, and otherwise falls
                        // back to the GameObject's name.
                        user.name = p_info.PlayerLabel != null ? p_info.PlayerLabel.Text
                                                               : p_info.gameObject.name;
                        user.Identifier = p_info.PlayerId;
                        user.Display = p_info.DisplayDevice;
                        user.PhysicalHand = p_info.HandTracking;
                        user.Body = p_info.BodyTracking;

                        return user;
                    }).ToArray();

                // Rows are added as new children of the toggle group, and rows that already exist
                // are left in place.
                RefreshList();
            }
        }

        private void Start()
        {
            m_currentUser = null;
            
            m_pingBtnTxt = m_pingBtn.GetComponentInChildren<Text>();
            m_pingBtnColor = m_pingBtn.GetComponentInChildren<Image>();
            CnxModeChanged();
        }

        private void RefreshList()
        {
            // Rows are created in name order, using the default string comparer.
            foreach (User user in m_userList.OrderBy(p_user => p_user.name))
            {
                UserItem item = Instantiate(
                        m_itemPrefab,
                        m_toggleGroup.transform)
                    .GetComponent<UserItem>();

                item.User = user;
                item.SetGroup(m_toggleGroup);
                // A click on a row reaches ItemSelected, which records the user for validation.
                item.OnUserSelected += ItemSelected;
            }
        }

        private void OnGUI()
        {
            // OnGUI can run several times per frame, so the validate button is re-evaluated
            // continually and stays enabled only while some toggle in the group is on.
            m_validateButton.interactable = m_toggleGroup.ActiveToggles().Count() != 0;
        }

        public void OnValidatePlayer()
        {
            NetworkMode cnxMode;
            // Dropdown index 0 means host and 1 means client. Any other index throws, so the
            // dropdown must list exactly these two options in this order.
            switch (m_cnxMode.value)
            {
                case 0:
                    cnxMode = NetworkMode.HOST;
                    break;
                case 1:
                    cnxMode = NetworkMode.CLIENT;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The port is passed as raw text. In client mode the port field is hidden but its text
            // is still included.
            UserConnectionSettings settings = new UserConnectionSettings
            {
                Realm = m_serverRealm.text,
                Host = m_serverAddress.text,
                Port = m_serverPort.text,
                NetworkMode = cnxMode,
                Path = m_serverLocation.text,
                UseSecure = m_serverWss.isOn
            };

            onPlayerSelected?.Invoke(m_currentUser, settings);
        }

        private void ItemSelected(object p_item, User p_user)
        {
            m_currentUser = p_user;
        }

        public void ExpandPopUp()
        {
            m_dialog.sizeDelta = new Vector2(m_dialog.sizeDelta.x, 650f);
        }

        public void CollapsePopUp()
        {
            m_dialog.sizeDelta = new Vector2(m_dialog.sizeDelta.x, 520f);
        }

        public void CnxModeChanged()
        {
            // Resolves this machine's host name and keeps only the IPv4 addresses.
            List<string> localAddrs = new List<string>();
            foreach (var ip in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localAddrs.Add(ip.ToString());
                }
            }

            // Host mode puts the first IPv4 address, in the order DNS returned them, into the
            // address field. It does not touch the realm field.
            if (m_cnxMode.value == 0)
            {
                m_serverAddress.text = localAddrs[0];
                m_serverPort.gameObject.SetActive(true);
                m_serverWss.gameObject.SetActive(false);
            }

            // Client mode prefills the remote host and realm and replaces the port field with the
            // secure toggle.
            if (m_cnxMode.value == 1)
            {
                m_serverAddress.text = "demo.interactserver.example";
                m_serverRealm.text = "demo1";
                m_serverPort.gameObject.SetActive(false);
                m_serverWss.gameObject.SetActive(true);
            }
        }

        public void PingServer()
        {
            m_pingBtnTxt.text = "Pinging server";
            StartCoroutine(PingBtnUpdate());
        }

        /// <summary>
        /// Fallback check over HTTP. Only ConnectionError and ProtocolError count as failure, so
        /// any other result, such as a data-processing error, shows Successful.
        /// </summary>
        IEnumerator GetRequest(string p_uri)
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(p_uri))
            {
                yield return webRequest.SendWebRequest();
                string[] pages = p_uri.Split('/');
                int page = pages.Length - 1;

                if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                    webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    m_pingBtnTxt.text = "Invalid address";
                    m_pingBtnColor.color = Color.red;
                    Debug.LogError(pages[page] + ": Error: " + webRequest.error);
                }
                else
                {
                    m_pingBtnTxt.text = "Successful";
                    m_pingBtnColor.color = Color.green;
                    Debug.Log(pages[page] + ":\nReceived: " + webRequest.downloadHandler.text);
                }
            }
        }

        IEnumerator PingBtnUpdate()
        {
            Ping ping = new Ping();

            // Yielding before the blocking Send gives the "Pinging server" label a chance to be
            // drawn.
            yield return new WaitForSeconds(0.001f);

            // Timeout in milliseconds, as Ping.Send expects. Send blocks the main thread for up to
            // this long.
            int timeout = 1000;
            try
            {
                var reply = ping.Send(m_serverAddress.text, timeout);
                // A null reply or any status other than Success, such as a timeout, is shown as
                // Failed.
                if (reply != null && reply.Status == System.Net.NetworkInformation.IPStatus.Success)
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
            catch (System.Net.NetworkInformation.PingException p)
            {
                Debug.Log("Error : " + p.Message);
                m_pingBtnTxt.text = "Failed";
                m_pingBtnColor.color = Color.red;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                Debug.Log("Error : " + e.Message);
                // Hands off to the HTTP check, which sets the label when its request completes.
                StartCoroutine(GetRequest("http://" + m_serverAddress.text));
            }
            finally
            {
                // Runs on every path, so the Ping is always disposed.
                ping.Dispose();
            }
            // The label and color are restored after two seconds whatever the outcome, including
            // after the HTTP fallback has started.
            yield return new WaitForSeconds(2f);
            m_pingBtnTxt.text = "Test connection";
            m_pingBtnColor.color = Color.white;
        }
    }
}
