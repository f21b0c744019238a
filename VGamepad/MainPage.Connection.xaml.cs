/*
 * Keeps a phone-side game controller linked to a PC server over one TCP socket on port 5000 and
 * turns button, joystick and touch events into short ASCII messages. Connect opens the socket from
 * the saved or prompted IPv4 address, ConnectCallback starts a receive loop, and ReceiveCallback
 * sorts incoming text into rumble/LED commands, the password echo, registration replies or a
 * rejection. ShowConnectedLED drives the red/green indicator and, once the password has been
 * echoed back, calls RegisterDevice. Outgoing traffic goes through StartCommunicating, which falls
 * back to Connect or HandleReconnect when the link is down. Sleep and WakeUp pause and restore
 * motion control and send repeated release messages.
 */
using Acr.UserDialogs;
using Plugin.DeviceSensors;
using ImageCircle.Forms.Plugin.Abstractions;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.StoreReview;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace VGamepad
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Runs on resume: clears the game and ad-loop flags and, except on first load, drops the
        /// old buffer. When Sleep recorded a motion mode, it restores that mode and reconnects; a
        /// forced collection follows.
        /// </summary>
        public void WakeUp(bool android = false)
        {
            try
            {
                // Clearing persisting ends any running PersistAds loop and lets the next button
                // press start a new one.
                gameInProgress = false;
                persisting = false;
                if (!firstLoad)
                {
                    sendBuffer = null;
                    // joyOnMotion is non-empty only when Sleep saw a motion mode active; both the
                    // motion restore and the reconnect below depend on it.
                    if (!string.IsNullOrEmpty(joyOnMotion))
                    {
                        Task.Run(() =>
                        {
                            // After one second, "0" restores navigation motion and "1" or "2" the
                            // matching joystick; clearing joyOnMotion makes the restore run once,
                            // and returning false stops the timer from repeating.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                if (joyOnMotion == "0")
                                {
                                    TurnOnNaviMotionTemp();
                                }
                                if (joyOnMotion == "1")
                                {
                                    TurnOnJoy1MotionTemp();
                                }
                                if (joyOnMotion == "2")
                                {
                                    TurnOnJoy2MotionTemp();
                                }
                                joyOnMotion = "";
                                return false;
                            });
                        });
                        Task.Run(() =>
                        {
                            // Starts red, reconnects, then sends "released:allall" at once and
                            // eight more times at 500 ms steps up to 4 s, so a server that answers
                            // late still receives a release of every input.
                            ShowConnectedLED(false);
                            Connect();
                            StartCommunicating("released:allall");
                            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                            Device.StartTimer(TimeSpan.FromMilliseconds(1500), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                            Device.StartTimer(TimeSpan.FromMilliseconds(2000), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                            Device.StartTimer(TimeSpan.FromMilliseconds(2500), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                            Device.StartTimer(TimeSpan.FromMilliseconds(3000), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                            Device.StartTimer(TimeSpan.FromMilliseconds(3500), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                            Device.StartTimer(TimeSpan.FromMilliseconds(4000), () =>
                            {
                                StartCommunicating("released:allall");
                                return false;
                            });
                        });
                    }
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

                }
                // lastInteracted is updated by button handlers; after more than reshowAds seconds
                // with no interaction the body tracker is switched off.
                if (DateTime.Now.Subtract(lastInteracted).TotalSeconds > reshowAds)
                {
                    DisableBodyTracker();
                }
            }
            catch
            {
                // Any exception during resume falls back to the retry path on a background task.
                Task.Run(() => HandleReconnect());
            }
        }
        /// <summary>
        /// Records which motion mode was on in joyOnMotion, checking navigation first, then
        /// joystick 1, then joystick 2, so WakeUp can restore exactly one. It turns that mode off
        /// and tells the server to release all inputs; exceptions are swallowed so backgrounding
        /// continues.
        /// </summary>
        public void Sleep(bool android = false)
        {
            try
            {
                if (motionControl)
                {
                    joyOnMotion = "0";
                    TurnOffNaviMotionTemp();
                }
                else if (joy1Motion)
                {
                    joyOnMotion = "1";
                    TurnOffJoy1MotionTemp();
                }
                else if (joy2Motion)
                {
                    joyOnMotion = "2";
                    TurnOffJoy2MotionTemp();
                }
                StartCommunicating("released:allall");
            }
            catch
            {

            }
        }
        private void SuggestJoy1MotionSwitch()
        {
            Task.Run(() =>
            {
                AskMotionControl();
            });
        }
        /// <summary>
        /// The config fields act as markers for an open dialog, so the password prompt only opens
        /// when no other prompt or confirm is showing and neither the IP nor the password flow is
        /// running. A non-blank answer closes the old socket, nulls it so Connect builds a new one,
        /// stores the text under "ServerPass" and reconnects.
        /// </summary>
        private async void GetPassFromUser()
        {
            if (passPromptConfig == null && promptConfig == null && confirmConfig == null && getIPInUse == false && getPassInUse == false)
            {
                getPassInUse = true;
                passPromptConfig = new PromptConfig()
                {
                    InputType = InputType.Password,
                    OkText = "Save",
                    Title = "Please Set A Password To Secure Connection"
                };
                PromptResult result = await UserDialogs.Instance.PromptAsync(passPromptConfig);
                player.FullScreen();
                if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                {
                    // While wrongPass is true StartCommunicating sends nothing; ReceiveCallback
                    // clears it when the server echoes this password back.
                    wrongPass = true;
                    // Properties.Add throws on an existing key, so the old entry is removed first.
                    Application.Current.Properties.Remove("ServerPass");
                    serverPass = "";
                    DisconnectFromServer();
                    //mark socket as null to be recreated upon new Connect()
                    clientSocket = null;
                    confirmConfig = null;
                    serverPass = result.Text;
                    Application.Current.Properties.Add("ServerPass", serverPass.ToString());
                    await Application.Current.SavePropertiesAsync();
                    passPromptConfig = null;
                    Connect();
                    getPassInUse = false;
                }
                else
                {
                    getPassInUse = false;
                }
                getPassInUse = false;
                passPromptConfig = null;
            }
            // If there is still no password (cancelled, blank, or the prompt was skipped by the
            // guard), it checks again after 4 seconds and reopens the prompt unless one is already
            // running, repeating until a password is stored.
            if (serverPass == null || string.IsNullOrEmpty(serverPass.ToString()))
            {
                Device.StartTimer(TimeSpan.FromSeconds(4), () =>
                {
                    if (serverPass == null || string.IsNullOrEmpty(serverPass.ToString()))
                    {
                        if (!getPassInUse)
                        {
                            getPassInUse = false;
                            passPromptConfig = null;
                            GetPassFromUser();
                        }
                    }
                    return false;
                });
            }
        }
        /// <summary>
        /// Applies the "xboxnone" background and stores "XBOXnone.png" as ControllerTheme; Add
        /// throws if that key already exists, so this fits only when no theme has been saved.
        /// </summary>
        private async void SetFirstControllerTheme()
        {
            ChangeBackground("xboxnone");
            controllerTheme = "XBOXnone.png";
            Application.Current.Properties.Add("ControllerTheme", controllerTheme.ToString());
            await Application.Current.SavePropertiesAsync();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = new ViewModels.MainPageViewModel();
        }
        /// <summary>
        /// Synchronized locks on this page instance, so calls from timers, tasks and callbacks run
        /// one at a time. With no socket it resolves the address from memory, then from
        /// "ServerIPAddress", otherwise it prompts; with an existing socket that fails the poll
        /// check it closes it and begins a new connect to endPoint.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Connect()
        {
            try
            {
                if (clientSocket == null)
                {
                    // No address anywhere: the prompt runs on a background task, and since the
                    // address is still empty no socket is created on this pass.
                    if (string.IsNullOrEmpty(serverIPaddress.ToString()) && !Application.Current.Properties.ContainsKey("ServerIPAddress"))
                    {
                        Task.Run(() =>
                        {
                            GetIPfromUser(true);
                        });
                    }
                    if (string.IsNullOrEmpty(serverIPaddress.ToString()) && Application.Current.Properties.ContainsKey("ServerIPAddress"))
                    {
                        // The stored value comes out as an object, which is why the address is
                        // used through ToString from here on.
                        Application.Current.Properties.TryGetValue("ServerIPAddress", out serverIPaddress);
                        SetServerIPValueText(serverIPaddress.ToString());
                    }
                    if (!string.IsNullOrEmpty(serverIPaddress.ToString()))
                    {
                        // NoDelay turns off Nagle batching so each short key message leaves at
                        // once; IPAddress.Parse throws on malformed text, which lands in the
                        // catch.
                        clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        clientSocket.NoDelay = true;
                        endPoint = new IPEndPoint(IPAddress.Parse(serverIPaddress.ToString()), 5000);
                        clientSocket.BeginConnect(endPoint, new AsyncCallback(ConnectCallback), clientSocket);
                    }

                }
                else
                {
                    if (SocketConnected(clientSocket) == false)
                    {
                        DisconnectFromServer();
                        clientSocket.BeginConnect(endPoint, new AsyncCallback(ConnectCallback), clientSocket);
                    }
                }
                // Connected is read straight after BeginConnect; the green state also depends on
                // the password flags checked in ShowConnectedLED.
                if (clientSocket != null && clientSocket.Connected == true)
                {
                    ShowConnectedLED(true);
                }
                else
                {
                    ShowConnectedLED(false);
                }
            }
            catch
            {
                // On any failure the socket is discarded and, after a blocking 1 s wait that holds
                // the Synchronized lock, Connect runs again and builds a fresh socket.
                ShowConnectedLED(false);
                clientSocket = null;

                WaitForConnection(1000);
                Connect();
            }
        }
        /// <summary>
        /// Sends "id=&lt;name&gt;,&lt;controller&gt;,&lt;os&gt;" so the server can register this
        /// phone; for a cleaned name N with an Xbox theme on iOS the message is "id=N,xbox,ios".
        /// Errors are swallowed.
        /// </summary>
        private void RegisterDevice()
        {
            try
            {
                sendBuffer = null;
                deviceName = GetDeviceName();
                // Any theme name containing "xbox" in any case counts as Xbox, everything else as
                // "ps"; every platform other than Android reports "ios".
                var controller = controllerTheme.ToString().ToLower().Contains("xbox") ? "xbox" : "ps";
                var os = Device.RuntimePlatform == "Android" ? "android" : "ios";
                sendBuffer = Encoding.ASCII.GetBytes("id=" + deviceName + "," + controller + "," + os);
                if (clientSocket != null && SocketConnected(clientSocket))
                {
                    clientSocket.BeginSend(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, new AsyncCallback(SendCallback), clientSocket);
                }

                sendBuffer = null;

                // Two seconds later, if ReceiveCallback has not set registered and a socket
                // exists, one extra receive is started with a fresh buffer so the registration
                // reply is read by the same ReceiveCallback.
                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    if (registered || clientSocket == null) return false;
                    sendBuffer = new Byte[clientSocket.ReceiveBufferSize];
                    clientSocket.BeginReceive(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), sendBuffer);
                    //Check 2 seconds later if the phone name has been registered
                    return false;
                }); 

            }
            catch
            {
            }
        }
        /// <summary>
        /// Removes whatever the page's regex matches from the device name; the result prefixes each
        /// outgoing message and is compared with the last field of incoming "Shock" and
        /// "registered" messages.
        /// </summary>
        private string GetDeviceName()
        {
            return regex.Replace(Xamarin.Essentials.DeviceInfo.Name, "");
        }
        /// <summary>
        /// Sends on a thread-pool task so UI-thread callers do not block; the outer try covers only
        /// starting the task. While wrongPass is set or the socket looks down, the key is not sent
        /// and Connect is called instead.
        /// </summary>
        public void StartCommunicating(string key = null)
        {
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        if (!wrongPass)
                        {
                            if (SocketConnected(clientSocket))
                            {
                                if (string.IsNullOrEmpty(deviceName))
                                {
                                    deviceName = GetDeviceName();
                                }
                                // Messages are "name@key~", e.g. name "Pad" with "pressed:A" gives
                                // "Pad@pressed:A~"; a key of exactly one space is sent bare. The
                                // local buffer shadows the field, so concurrent sends use separate
                                // arrays.
                                var sendBuffer = key != " " ? Encoding.ASCII.GetBytes(deviceName + "@" + key + "~") : Encoding.ASCII.GetBytes(key);
                                clientSocket.BeginSend(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, new AsyncCallback(SendCallback), clientSocket);
                                ShowConnectedLED(true);
                                // A send that starts without error resets the failure counter read
                                // by HandleReconnect and ReEnterIP.
                                attempt = 0;
                            }
                            else
                            {
                                ShowConnectedLED(false);
                                Connect();
                            }
                        }
                        else
                        {
                            ShowConnectedLED(false);
                            Connect();
                        }
                    }
                    catch
                    {
                        HandleReconnect();
                    }

                });
            }
            catch
            {
            }
        }
        /// <summary>
        /// attempt counts failures since the last reset. Each call waits 500 ms; while attempt
        /// stays below 10 it only calls Connect, which keeps the existing socket, e.g. 0 becomes 1
        /// and Connect runs. From 10 on the socket is closed and nulled so Connect builds a new
        /// one. attempt goes back to 0 after a successful send, a green LED or ReEnterIP, so until
        /// then every call rebuilds.
        /// </summary>
        private void HandleReconnect()
        {
            ShowConnectedLED(false);
            attempt++;
            WaitForConnection(500);
            if (attempt < 10)
            {
                Connect();
            }
            else
            {
                if (clientSocket != null)
                {
                    clientSocket.Close();
                }
                clientSocket = null;
                Connect();
            }
        }
        /// <summary>
        /// Prompts for the server address under the same open-dialog guard as the password prompt.
        /// A malformed entry shows a warning and calls Connect; a valid one replaces the stored
        /// address, discards the old socket and reconnects. Cancelling clears the markers and
        /// restores full screen.
        /// </summary>
        public async void GetIPfromUser(bool firstUse = false)
        {
            if (promptConfig == null && confirmConfig == null && passPromptConfig == null && getIPInUse == false)
            {
                getIPInUse = true;
                promptConfig = new PromptConfig()
                {
                    InputType = InputType.Url,
                    OkText = "Save",
                    Title = "Please enter the IP showed on your PC. Go to Settings and hit Help for more info.",
                    Placeholder = "000.000.000.000"
                };
                PromptResult result = await UserDialogs.Instance.PromptAsync(promptConfig);
                if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                {
                    if (ValidateIPv4(result.Text) == false)
                    {
                        await ShowAlertAsync("Wrong IP Format!", "Warning");
                        Connect();
                    }
                    else
                    {
                        Application.Current.Properties.Remove("ServerIPAddress");
                        serverIPaddress = "";
                        DisconnectFromServer();
                        //mark socket as null to be recreated upon new Connect()
                        clientSocket = null;
                        confirmConfig = null;
                        serverIPaddress = result.Text;
                        SetServerIPValueText(serverIPaddress.ToString());
                        Application.Current.Properties.Add("ServerIPAddress", serverIPaddress.ToString());
                        await Application.Current.SavePropertiesAsync();
                        promptConfig = null;
                        if (serverPass == null || string.IsNullOrEmpty(serverPass.ToString()))
                        {
                            // getIPInUse is still true here, so GetPassFromUser's guard skips the
                            // prompt and its 4-second timer is what retries it.
                            GetPassFromUser();
                        }
                        Connect();
                    }
                    getIPInUse = false;
                    player.FullScreen();
                }
                else
                {
                    getIPInUse = false;
                    promptConfig = null;
                    player.FullScreen();
                    return;
                }
                promptConfig = null;
                getIPInUse = false;
            }
        }
        /// <summary>
        /// Marshals the label update to the main thread; it is skipped while the page has no
        /// Content.
        /// </summary>
        private void SetServerIPValueText(string value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Content != null)
                {
                    ServerIPValue.Text = value;
                    OnPropertyChanged("ServerIPValue");
                }
            });
        }
        /// <summary>
        /// Green needs all three: connected, wrongPass false and correctPassReceived true, so an
        /// open socket whose password has not been echoed stays red. Going green resets attempt,
        /// sends the id if not yet registered and counts a success; any other call clears
        /// registered, so the next green state sends the id again.
        /// </summary>
        private void ShowConnectedLED(bool connected)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Content != null)
                {
                    if (connected == true && wrongPass == false && correctPassReceived == true)
                    {
                        attempt = 0;
                        if (!registered) {
                            RegisterDevice();
                        }
                        if (RedLED != null)
                        {
                            RedLED.IsVisible = false;
                        }
                        if (GreenLED != null)
                        {
                            
                            GreenLED.IsVisible = true;
                            deviceConnected = true;
                            MakeGlowLED(LED);
                            // IncreaseSuccess acts only while notStored is true and clears it, so
                            // repeated green updates add one success.
                            IncreaseSuccess();
                        }
                    }
                    else
                    {
                        registered = false;
                        if (RedLED != null)
                        {
                            RedLED.IsVisible = true;
                            deviceConnected = false;
                        }
                        if (GreenLED != null)
                        {
                            GreenLED.IsVisible = false;
                        }
                    }
                    OnPropertyChanged("GreenLED");
                    OnPropertyChanged("RedLED");
                }
            });
        }
        /// <summary>
        /// Increments the persisted "NumberOfSuccess" value: a stored 10 becomes 11, which passes
        /// the &gt; 10 test and requests a review, as does every later success; the value is
        /// removed and re-added because Add throws on an existing key.
        /// </summary>
        private async void IncreaseSuccess()
        {
            if (notStored == true)
            {
                notStored = false;
                Application.Current.Properties.TryGetValue("NumberOfSuccess", out numberOfSuccessObject);
                if (numberOfSuccessObject != null)
                {
                    numberOfSuccess = (int)numberOfSuccessObject;
                }
                numberOfSuccess++;
                if (numberOfSuccess > 10)
                {
                    await RequestForReviewAsync();
                }
                Application.Current.Properties.Remove("NumberOfSuccess");
                Application.Current.Properties.Add("NumberOfSuccess", numberOfSuccess);
                await Application.Current.SavePropertiesAsync();
            }
        }
        /// <summary>
        /// Nothing happens during a game (set by a positive rumble). On iOS the in-app review
        /// request is made each time; elsewhere the store page opens once, remembered by the
        /// "Reviewed" key.
        /// </summary>
        private async Task RequestForReviewAsync()
        {
            if (!gameInProgress)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await CrossStoreReview.Current.RequestReview(false);
                }
                else
                {
                    Application.Current.Properties.TryGetValue("Reviewed", out reviewedObject);
                    if (reviewedObject == null)
                    {
                        CrossStoreReview.Current.OpenStoreReviewPage("com.BrateVanCo.VGamepadFree");
                        Application.Current.Properties.Add("Reviewed", "true");
                        await Application.Current.SavePropertiesAsync();
                    }
                }
            }
        }
        /// <summary>
        /// alertConfig marks an open alert, so a second alert requested meanwhile is dropped; after
        /// dismissal full screen and the theme background are restored.
        /// </summary>
        private async Task ShowAlertAsync(string alert, string title)
        {
            if (alertConfig == null)
            {
                alertConfig = new AlertConfig()
                {
                    Message = alert,
                    Title = title
                };
                await UserDialogs.Instance.AlertAsync(alertConfig);
                alertConfig = null;
                player.FullScreen();
                ChangeBackground(controllerTheme.ToString());
            }
        }
        /// <summary>
        /// Offered only after more than four failures and while no confirm or IP prompt is open.
        /// "Yes" wipes the stored address and socket so Connect asks for a new IP; either answer
        /// resets attempt and calls Connect again.
        /// </summary>
        private async void ReEnterIP()
        {
            if (confirmConfig == null && promptConfig == null && reEnterIPInUse == false && attempt > 4)
            {
                reEnterIPInUse = true;
                confirmConfig = new ConfirmConfig()
                {
                    OkText = "Yes",
                    CancelText = "No",
                    Title = "Not Connecting! Re-Enter Server IP?"
                };
                if (await UserDialogs.Instance.ConfirmAsync(confirmConfig))
                {
                    Application.Current.Properties.Remove("ServerIPAddress");
                    serverIPaddress = "";
                    DisconnectFromServer();
                    //mark socket as null to be recreated upon new Connect()
                    clientSocket = null;
                    confirmConfig = null;
                    Connect();

                }
                else
                {
                    confirmConfig = null;
                    Connect();
                }
                player.FullScreen();
                reEnterIPInUse = false;
                attempt = 0;
                Connect();
            }
        }
        public bool ValidateIPv4(string ipString)
        {
            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }
            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }
            byte tempForParsing;
            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }
        /// <summary>
        /// Poll waits up to 1000 microseconds; a socket that reads as readable with zero bytes
        /// available has had its connection closed by the peer, so that pair reports false. A null
        /// socket or any exception, such as polling a closed socket, also gives false.
        /// </summary>
        private bool SocketConnected(Socket s)
        {
            try
            {
                if (s != null)
                {
                    bool part1 = s.Poll(1000, SelectMode.SelectRead);
                    bool part2 = (s.Available == 0);
                    if (part1 && part2)
                        return false;
                    else
                        return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Completes the connect and starts the receive loop; if EndConnect throws, the error is
        /// ignored and recovery is left to later StartCommunicating or Connect calls.
        /// </summary>
        private void ConnectCallback(IAsyncResult AR)
        {
            try
            {
                clientSocket.EndConnect(AR);
                receiveBuffer = new Byte[clientSocket.ReceiveBufferSize];
                clientSocket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), receiveBuffer);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Trims the buffer to the bytes actually read; zero bytes means the server closed the
        /// connection, and returning without a new BeginReceive ends the loop. Branch order: rumble
        /// for this device, password echo, registration reply, then anything else counts as
        /// rejection.
        /// </summary>
        private void ReceiveCallback(IAsyncResult AR)
        {
            try
            {
                receiveBuffer = (byte[])AR.AsyncState;
                receiveBuffer = receiveBuffer.Take(clientSocket.EndReceive(AR)).ToArray();
                if (receiveBuffer.Length == 0) return;
                var receivedText = Encoding.ASCII.GetString(receiveBuffer).TrimEnd('\0');
                // Shock messages end with the target name: "Shock:large:120:Pad" is handled only
                // when deviceName is "Pad" and shock is enabled.
                if (receivedText.StartsWith("Shock") && shock == true)
                {
                    sections = receivedText.Split(':');
                    if (sections.LastOrDefault() == deviceName)
                    {
                        InterpretShock(sections);
                        // A rumble addressed to this device shows the link works, so wrongPass is
                        // cleared and CheckConnection resends a release if the LED is still red.
                        wrongPass = false; CheckConnection();
                    }
                }
                else if (!string.IsNullOrEmpty(serverPass.ToString()) && receivedText.Equals(serverPass.ToString()))
                {
                    correctPassReceived = true;
                    wrongPass = false;
                    ShowConnectedLED(true);
                }
                else if ((receivedText.StartsWith("registered") && receivedText.Split(':').LastOrDefault() == deviceName) || receivedText.StartsWith(deviceName))
                {
                    registered = true;
                }
                else if (receivedText != " " && correctPassReceived == false && gameInProgress == false)
                {
                    wrongPass = true;
                    ShowConnectedLED(false);
                }
                // A new buffer is armed for each receive so the array just processed is not
                // reused.
                receiveBuffer = new Byte[clientSocket.ReceiveBufferSize];
                clientSocket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), receiveBuffer);
                // Reads the indicator state from this callback thread; a red LED sends the receive
                // path into the retry logic.
                if (RedLED.IsVisible)
                {
                    HandleReconnect();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Sends a release of all inputs when the red LED is showing, which also makes
        /// StartCommunicating reconnect if the link is down.
        /// </summary>
        private void CheckConnection()
        {
            if (RedLED.IsVisible == true)
            {
                StartCommunicating("released:allall");
            }
        }

        /// <summary>
        /// Expects Shock:motor:value:...:name. With five or more parts, parts 2 to 4 become red,
        /// green and blue while value also stays part 2, so "Shock:led:255:0:0:Pad" gives value 255
        /// and red 255. Convert.ToInt16 throws on non-numeric or out-of-range text, and the catch
        /// drops the message.
        /// </summary>
        private void InterpretShock(string[] sections)
        {
            try
            {
                motor = sections[1];
                value = sections[2];
                red = "";
                green = "";
                blue = "";
                if (sections.Length > 4)
                {
                    red = sections[2];
                    green = sections[3];
                    blue = sections[4];
                }
                if (!string.IsNullOrEmpty(motor) && !string.IsNullOrEmpty(value))
                {
                    SendShock(motor, Convert.ToInt16(value), red, green, blue);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// A positive value marks a game in progress, which blocks review requests and stops the ad
        /// loop. On Android the vibration length in ms is the value times 3, 2 or 4 by motor, e.g.
        /// "large" with 100 gives 300 ms; elsewhere player is called with fixed levels and the
        /// value only gates the call.
        /// </summary>
        private void SendShock(string motor, short v, string red, string green, string blue)
        {
            try
            {
                if (v > 0)
                {
                    gameInProgress = true;
                    showAds = false;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        if (motor == "large")
                        {
                            Vibration.Vibrate(v * 3);
                        }
                        if (motor == "small")
                        {
                            Vibration.Vibrate(v * 2);
                        }
                        if (motor == "largeSmall")
                        {
                            Vibration.Vibrate(v * 4);
                        }
                    }
                    else
                    {
                        if (motor == "large")
                        {
                            player.Vibrate(3);
                        }
                        if (motor == "small")
                        {
                            player.GiveHaptic(3);
                        }
                        if (motor == "largeSmall")
                        {
                            player.Vibrate(1);
                        }
                    }
                }
                // Explicit RGB parts set the LED colour directly; otherwise the value picks a
                // preset: 0 GhostWhite, 1 Red, 2 Blue, 3 Yellow, 4 Green, 5 Purple, and any other
                // value leaves the colour unchanged.
                if (motor == "led")
                {
                    if (!string.IsNullOrEmpty(red) && !string.IsNullOrEmpty(green) && !string.IsNullOrEmpty(blue))
                    {
                        var color = Color.FromRgb(Convert.ToInt16(red), Convert.ToInt16(green), Convert.ToInt16(blue));
                        ChangeLEDColor(color);
                    }
                    else
                    {
                        if (v == 0)
                        {
                            ChangeLEDColor(Color.GhostWhite);
                        }
                        else if (v == 1)
                        {
                            ChangeLEDColor(Color.Red);
                        }
                        else if (v == 2)
                        {
                            ChangeLEDColor(Color.Blue);
                        }
                        else if (v == 3)
                        {
                            ChangeLEDColor(Color.Yellow);
                        }
                        else if (v == 4)
                        {
                            ChangeLEDColor(Color.Green);
                        }
                        else if (v == 5)
                        {
                            ChangeLEDColor(Color.Purple);
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Completes an asynchronous send; errors are ignored, and the next StartCommunicating poll
        /// decides whether to reconnect.
        /// </summary>
        private void SendCallback(IAsyncResult AR)
        {
            try
            {
                clientSocket.EndSend(AR);
            }
            catch
            {
            }
        }
        private void Wait(int duration)
        {
        }
        /// <summary>
        /// Blocks the calling thread for the given milliseconds; inside Connect this also holds its
        /// lock.
        /// </summary>
        private void WaitForConnection(int duration)
        {
            Task.Delay(duration).Wait();
        }
        /// <summary>
        /// Closes the socket but keeps the reference; callers that need a fresh socket set
        /// clientSocket to null themselves.
        /// </summary>
        public void DisconnectFromServer()
        {
            if (clientSocket != null)
            {
                clientSocket.Close();
            }
        }
        /// <summary>
        /// In rearrange mode any button except the settings and guide buttons is selected for
        /// moving: coordinates are saved, other selections cleared and the button dimmed to half
        /// opacity, and no press is sent. Otherwise the tap goes to TriggerButtonClick.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            lastInteracted = DateTime.Now;
            clickedButton = (Button)sender;
            if (reArrange && clickedButton.Text != "SettingButton" && clickedButton.Text != "Guide")
            {
                SaveCustomCoordinates(false);
                UnselectButtons();
                UnselectCanvases();
                UnselectJoysticks();
                UnselectTouchButton();
                selectedButton = (Button)sender;
                selectedButton.Opacity = 0.5;
                selectedButton.BackgroundColor = color;
                return;
            }
            TriggerButtonClick(clickedButton, true);
        }
        /// <summary>
        /// Start of a held press: sends "pressed:&lt;text&gt;", plays the click, gives haptic
        /// feedback and highlights the button until Button_Released clears it.
        /// </summary>
        private void Button_Pressed(object sender, EventArgs e)
        {
            heldButton = (Button)sender;
            lastInteracted = DateTime.Now;
            StartCommunicating("pressed:" + heldButton.Text);
            PlayClickAsync();
            GiveFeedback();
            HighlightButton(heldButton);
            PersistAds();
        }
        /// <summary>
        /// persisting allows only one loop at a time. Every 1.5 s while showAds stays true, it
        /// alternates two ad button states at the held button; the loop ends once a rumble clears
        /// showAds or WakeUp clears persisting.
        /// </summary>
        private void PersistAds()
        {
            try
            {
                if (!persisting)
                {
                    persisting = true;
                    Task.Run(() =>
                    {
                        while (showAds == true && persisting)
                        {
                            // "interstitial" shows with true and switches to "reward"; any other
                            // value shows with false and switches back to "interstitial".
                            if (nextAd == "interstitial")
                            {
                                nextAd = "reward";
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ShowInterstitialAdsButton(true, heldButton);
                                });
                            }
                            else
                            {
                                nextAd = "interstitial";
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ShowInterstitialAdsButton(false, heldButton);
                                });
                            }
                            Task.Delay(1500).Wait();
                        }
                    });
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only when hasHaptic is set: Android vibrates for 10 times the value in ms (default 3
        /// gives 30 ms); other platforms pass the level to player.
        /// </summary>
        private void GiveFeedback(int value = 3)
        {
            if (hasHaptic)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    Vibration.Vibrate(10 * value);
                }
                else { player.GiveHaptic(value); }
            }
        }
        private void HighlightButton(Button button)
        {
            pressedButton = button;
            button.BackgroundColor = Color.LightYellow;
        }
        private void UnHighlightButton(Button button)
        {
            button.BackgroundColor = Color.Transparent;
        }
        /// <summary>
        /// Sends the release for the held button and clears the yellow highlight set by
        /// Button_Pressed.
        /// </summary>
        private void Button_Released(object sender, EventArgs e)
        {
            button3 = (Button)sender;
            StartCommunicating("released:" + button3.Text);
            UnHighlightButton(button3);
        }
        /// <summary>
        /// Sends the release without changing the button's background.
        /// </summary>
        private void Button_Released2(object sender, EventArgs e)
        {
            button4 = (Button)sender;
            StartCommunicating("released:" + button4.Text);
        }
        /// <summary>
        /// A tap sends only the press message. "Rec" toggles recording with opacity 1 for on and
        /// 0.3 for off, "Guide" and "Touchpad" dim to 0.2 for 150 ms, and every other button
        /// flashes yellow for 150 ms.
        /// </summary>
        private void TriggerButtonClick(Button button, bool withSound)
        {
            lastInteracted = DateTime.Now;
            StartCommunicating("pressed:" + button.Text);
            if (withSound) { PlayClickAsync(); }
            GiveFeedback();
            if (button.Text == "Rec")
            {
                if (recording == false)
                {
                    button.Opacity = 1;
                    recording = true;
                }
                else
                {
                    button.Opacity = 0.3;
                    recording = false;
                }
            }
            else if (button.Text == "Guide" || button.Text == "Touchpad")
            {
                button.Opacity = 0.2;
                Device.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                {
                    button.Opacity = 1;
                    return false;
                });
            }
            else
            {
                button.BackgroundColor = Color.LightYellow;
                Device.StartTimer(TimeSpan.FromSeconds(0.15), () =>
                {
                    button.BackgroundColor = Color.Transparent;
                    return false;
                });
            }
            PersistAds();
        }
        private void PlayClickAsync()
        {
            try
            {
                if (hasSound)
                {
                    player.PlayAudioFile("click.mp3");
                }
            }
            catch
            {

            }
        }
        
        /// <summary>
        /// Exposed as an Action so a bound joystick control can invoke it; each call reads the
        /// label texts as they are at that moment.
        /// </summary>
        public Action GetJoystickData
        {
            get
            {
                return () =>
                {
                    ExtractJoysticksData("JoystickControl");
                };
            }
        }
        public Action GetJoystickData2
        {
            get
            {
                return () =>
                {
                    ExtractJoysticksData("JoystickControl2");
                };
            }
        }
        /// <summary>
        /// When the socket reports Connected, sends "JoystickControl,x,y,distance,angle,force"
        /// built from that stick's label texts, later wrapped as "name@...~". In rearrange mode it
        /// also selects the stick, and any name other than "JoystickControl" maps to stick 2.
        /// </summary>
        private void ExtractJoysticksData(string controlName)
        {
            try
            {
                if (clientSocket != null && clientSocket.Connected == true)
                {
                    if (controlName == "JoystickControl")
                    {
                        if (Xposition1 != null && Yposition1 != null && Distance1 != null && Angle1 != null && Force1 != null)
                        {
                            StartCommunicating(controlName + "," + Xposition1.Text + "," + Yposition1.Text + "," + Distance1.Text + "," + Angle1.Text + "," + Force1.Text);
                        }
                    }
                    else if (controlName == "JoystickControl2")
                    {
                        if (Xposition2 != null && Yposition2 != null && Distance2 != null && Angle2 != null && Force2 != null)
                        {
                            StartCommunicating(controlName + "," + Xposition2.Text + "," + Yposition2.Text + "," + Distance2.Text + "," + Angle2.Text + "," + Force2.Text);
                        }
                    }
                }
                if (reArrange == true)
                {
                    if (controlName == "JoystickControl")
                    {
                        JoystickSelected(1);
                    }
                    else
                    {
                        JoystickSelected(2);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Stores the paint event in args, which the gauge drawing then reads.
        /// </summary>
        private async void OnCanvasViewPaintSurfaceAsync(object sender, SKPaintSurfaceEventArgs e)
        {
            args = e;
            await drawGaugeAsync();
        }
        private async void OnCanvasViewPaintSurfaceAsync2(object sender, SKPaintSurfaceEventArgs e)
        {
            args = e;
            await drawGauge2Async();
        }
        /// <summary>
        /// Invalidating the canvas raises its paint event, which redraws the gauge for the new
        /// slider value.
        /// </summary>
        private void sliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            if (canvas != null)
            {
                canvas.InvalidateSurface();
            }
        }
        private void sliderValueChanged2(object sender, ValueChangedEventArgs args)
        {
            if (canvas2 != null)
            {
                canvas2.InvalidateSurface();
            }
        }
        /// <summary>
        /// Input is processed before the gauge is built, so the drawing reflects the current slider
        /// state.
        /// </summary>
        public async Task drawGaugeAsync()
        {
            ProcessInput();
            await
                CreateGauge();
        }
        public async Task drawGauge2Async()
        {
            ProcessInput2();
            await
                CreateGauge2();
        }
        /// <summary>
        /// Returned Action takes a state and a key, e.g. ("pressed", "L2") sends "pressed:L2", then
        /// runs TouchButtonSelected.
        /// </summary>
        public Action<string, string> TriggerButton
        {
            get
            {
                return (action, id) =>
                {
                    TriggerButtonById(action, id);
                    TouchButtonSelected();
                };
            }
        }
        /// <summary>
        /// Sends "state:key" through StartCommunicating and records the interaction time used by
        /// WakeUp.
        /// </summary>
        private void TriggerButtonById(string state, string key)
        {
            StartCommunicating(state + ":" + key);
            lastInteracted = DateTime.Now;
        }
    }
}
