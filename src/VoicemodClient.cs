/*
 * Connects to the Voicemod Desktop local WebSocket API, sends it JSON actions and keeps a mirror
 * of the current voice, the voice list and three toggle flags. ConnectAsync tries endpoints in
 * order. On the first socket that opens, it starts a background receive loop and then registers
 * and fetches the voice list and the current voice. Requests that expect a reply park a callback
 * in _pendingActions under their actionID. The receive loop reassembles frames, matches replies by
 * actionID and hands payloads to the main thread through MainThreadDispatcher, while pushed
 * currentUpdated events update the current voice directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MelonLoader;

namespace VoiceMaster
{
    /// <summary>
    /// One entry of the voice list built from a getVoices reply; IsFavorite is set when Id equals
    /// one of the five configured favorite voice ids.
    /// </summary>
    public class VoiceInfo
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public bool IsFavorite { get; set; }

        public VoiceInfo(string id, string name, bool isFavorite = false)
        {
            Id = id;
            Name = name;
            IsFavorite = isFavorite;
        }
    }

    public class VoicemodClient
    {
        /// <summary>
        /// Single shared client, built on first access to Instance; Lazy's default mode makes that
        /// construction thread-safe.
        /// </summary>
        private static readonly Lazy<VoicemodClient> _instance = new Lazy<VoicemodClient>(() => new VoicemodClient());
        public static VoicemodClient Instance => _instance.Value;

        /// <summary>
        /// Replaced by a new socket on every connection attempt; IsConnected and every send read
        /// its state.
        /// </summary>
        private ClientWebSocket _webSocket;
        /// <summary>
        /// Cancels the receive loop; a new one is created per attempt and cancelled by Disconnect
        /// or a failed attempt.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _isConnecting = false;
        /// <summary>
        /// Set to true whenever the receive loop ends and back to false after a successful connect.
        /// </summary>
        private bool _reconnectRequired = false;
        private DateTime _lastReconnectAttempt = DateTime.MinValue;

        private readonly object _randomLock = new object();

        /// <summary>
        /// Maps an outgoing actionID to the handler for its reply; the entry is removed when a
        /// reply with that id arrives, so each handler runs at most once.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<JsonElement>> _pendingActions = new ConcurrentDictionary<string, Action<JsonElement>>();

        // Voice State
        public string CurrentVoiceId { get; private set; } = "";
        public string CurrentVoiceName { get; private set; } = "";
        public List<VoiceInfo> AvailableVoices { get; private set; } = new List<VoiceInfo>();
        /// <summary>
        /// False both when the socket is null, as after Disconnect, and when it exists but is not
        /// in the Open state.
        /// </summary>
        public bool IsConnected => _webSocket?.State == WebSocketState.Open;
        public bool IsConnecting => _isConnecting;

        // Raised on the main thread
        public event Action OnStatusChanged;
        public event Action OnVoicesUpdated;

        /// <summary>
        /// These three flags are local mirrors flipped by the toggle methods; nothing shown reads
        /// them back from Voicemod, so they rely on the starting values matching the desktop app.
        /// </summary>
        public bool IsMuted { get; private set; } = false;
        public bool IsVoiceChangerActive { get; private set; } = true;
        public bool IsHearMyselfActive { get; private set; } = false;
        /// <summary>
        /// Last voiceId reported by a getCurrentVoice reply, or empty if the reply held null.
        /// </summary>
        private string _currentVoicemodVoiceId = "";

        /// <summary>
        /// The flag flips before the send, and the send is not awaited, so the flag changes even if
        /// SendJsonMessageAsync fails and only logs.
        /// </summary>
        public void ToggleMute()
        {
            if (!IsConnected) return;

            IsMuted = !IsMuted;
            SendToggleAction("toggleMuteMic");
        }

        public void ToggleVoiceChanger()
        {
            if (!IsConnected) return;

            IsVoiceChangerActive = !IsVoiceChangerActive;
            SendToggleAction("toggleVoiceChanger");
        }

        public void ToggleHearMyself()
        {
            if (!IsConnected) return;

            IsHearMyselfActive = !IsHearMyselfActive;
            SendToggleAction("toggleHearMyVoice");
        }

        /// <summary>
        /// Each toggle gets a fresh actionID but no entry in _pendingActions, so any reply to it is
        /// not matched to a handler.
        /// </summary>
        private void SendToggleAction(string toggleAction)
        {
            var action = new
            {
                actionID = Guid.NewGuid().ToString(),
                payload = new
                {
                    action = toggleAction
                },
                timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
                context = "voicemod_desktop"
            };

            _ = SendJsonMessageAsync(action);
        }

        /// <summary>
        /// Status changes are raised from the receive loop's thread-pool thread, so subscribers are
        /// queued to run on the main thread.
        /// </summary>
        private void RaiseStatusChanged()
        {
            MainThreadDispatcher.Enqueue(() => OnStatusChanged?.Invoke());
        }

        /// <summary>
        /// Returns at once when already open or while an attempt runs; the status event fires
        /// before the loop so listeners can show the connecting state.
        /// </summary>
        public async Task ConnectAsync()
        {
            if (IsConnected || _isConnecting) return;

            _isConnecting = true;
            RaiseStatusChanged();
            await TryConnectLoopAsync();
        }

        private async Task TryConnectLoopAsync()
        {
            // The configured port is tried first, then the fixed ports in the order listed; the
            // first endpoint that opens wins.
            string[] endpoints = new[]
            {
                $"ws://localhost:{ModConfig.VoicemodPort.Value}/vmpapi/",
                "ws://localhost:59129/vmpapi/",
                "ws://localhost:59122/vmpapi/",
                "ws://localhost:59126/vmpapi/",
                "ws://localhost:59128/vmpapi/"
            };

            // Attempts are sequential: each one finishes connecting or failing before the next URL
            // is tried.
            foreach (var url in endpoints)
            {
                if (await TryConnectToUrlAsync(url))
                {
                    _isConnecting = false;
                    RaiseStatusChanged();
                    return; // Connected successfully!
                }
            }

            // Reached only when every endpoint failed; the flag is cleared and status raised so
            // listeners leave the connecting state.
            _isConnecting = false;
            RaiseStatusChanged();
            MelonLogger.Warning("Could not connect to Voicemod on any standard port! Make sure Voicemod Desktop is running.");
        }

        private async Task<bool> TryConnectToUrlAsync(string url)
        {
            // A fresh socket and token source per attempt, because the catch block below disposes
            // both when the attempt fails.
            _webSocket = new ClientWebSocket();
            _cts = new CancellationTokenSource();

            try
            {
                MelonLogger.Msg($"Connecting to Voicemod at {url}...");

                // A refused or failed connection throws here and is handled by the catch, which
                // returns false so the next URL is tried.
                await _webSocket.ConnectAsync(new Uri(url), _cts.Token);

                MelonLogger.Msg("Connected successfully to Voicemod WebSocket!");
                NotificationHelper.ShowSuccess("Voicemod", "Connected to Voicemod Desktop!", 2.5f);

                // The receive loop is started on the next line, before registration, because the
                // fetches inside RegisterClientAsync wait up to 3 s each for replies that only
                // that loop can deliver.
                _reconnectRequired = false;

                // Start background receiving loop
                _ = Task.Run(() => ReceiveLoopAsync(_cts.Token));

                // Register with Voicemod
                await RegisterClientAsync();

                // True means the socket opened; how registration and the fetches turned out does
                // not change this result.
                return true;
            }
            catch (Exception ex)
            {
                MelonLogger.Warning($"Failed to connect to Voicemod at {url}: {ex.Message}");
                
                // Abort sits in its own try so a throw there cannot skip disposing the socket and
                // the token source.
                try { _webSocket?.Abort(); } catch { }
                _webSocket?.Dispose();
                _cts?.Cancel();
                _cts?.Dispose();

                return false;
            }
        }

        /// <summary>
        /// The voice list is fetched before the current voice so UpdateCurrentVoice can find the
        /// voice's name in AvailableVoices.
        /// </summary>
        private async Task RegisterClientAsync()
        {
            var registration = new
            {
                actionID = Guid.NewGuid().ToString(),
                payload = new
                {
                    clientKey = "YOUR_VOICEMOD_CLIENT_KEY"
                },
                timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
                context = "client"
            };

            // No handler is registered for the registration message, so no reply is waited for.
            await SendJsonMessageAsync(registration);

            // Query initial states
            await FetchVoicesListAsync();
            await FetchCurrentVoiceAsync();
        }

        private async Task ReceiveLoopAsync(CancellationToken token)
        {
            // An 8 KB buffer; longer messages arrive over several reads. For example, a
            // 20,000-byte message takes reads of 8192, 8192 and 3616 bytes, appended until
            // EndOfMessage.
            byte[] buffer = new byte[1024 * 8];
            var messageBuilder = new StringBuilder();

            try
            {
                // The loop ends on cancellation, on a socket that is no longer open, or on a null
                // socket after Disconnect.
                while (!token.IsCancellationRequested && _webSocket?.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result;
                    // Cleared per message, so each text passed on is exactly one complete
                    // WebSocket message.
                    messageBuilder.Clear();

                    do
                    {
                        result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), token);

                        // On a close frame from the host, the loop answers with a close and exits;
                        // the finally block still runs.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            MelonLogger.Warning("Voicemod WebSocket closed by host.");
                            await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
                            return;
                        }

                        messageBuilder.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);

                    // Parsing runs on this background thread; only callbacks and UI work are moved
                    // to the main thread.
                    string responseJson = messageBuilder.ToString();
                    ProcessIncomingMessage(responseJson);
                }
            }
            catch (OperationCanceledException)
            {
                // Normal cancellation
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Voicemod receive loop exception: " + ex.Message);
            }
            finally
            {
                // Runs on every way out of the loop (close, cancel or error): it marks that a
                // reconnect is needed and notifies listeners.
                _reconnectRequired = true;
                RaiseStatusChanged();
            }
        }

        /// <summary>
        /// One message is checked both as a reply, by actionID, and as a pushed event, by
        /// eventType; the two checks are independent.
        /// </summary>
        private void ProcessIncomingMessage(string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                // A message without actionID gives null here, so the callback step below is
                // skipped.
                string? actionID = root.TryGetProperty("actionID", out var actionProp) ? actionProp.GetString() : null;

                // Trigger pending callback
                if (!string.IsNullOrEmpty(actionID) && _pendingActions.TryRemove(actionID, out var callback))
                {
                    if (root.TryGetProperty("payload", out var payload))
                    {
                        // The clone is needed because the using declaration disposes the document
                        // when this method returns, before the queued handler runs.
                        var detachedPayload = payload.Clone(); // outlives the disposed document
                        MainThreadDispatcher.Enqueue(() => callback(detachedPayload));
                    }
                }

                // Extract events / notifications pushed by Voicemod (such as voice changes in Voicemod Desktop)
                if (root.TryGetProperty("eventType", out var eventTypeProp))
                {
                    string eventType = eventTypeProp.GetString();
                    // Only currentUpdated is handled; any other eventType is ignored.
                    if (eventType == "currentUpdated")
                    {
                        // The voice id is read from payload.id first, or else from
                        // payload.voice.id; if neither is present, only the delayed re-fetch below
                        // runs.
                        if (root.TryGetProperty("payload", out var payloadProp))
                        {
                            // Try direct ID first
                            if (payloadProp.TryGetProperty("id", out var idProp))
                            {
                                UpdateCurrentVoice(idProp.GetString());
                            }
                            // Or try nested voice object
                            else if (payloadProp.TryGetProperty("voice", out var voiceProp) && voiceProp.TryGetProperty("id", out var vIdProp))
                            {
                                UpdateCurrentVoice(vIdProp.GetString());
                            }
                        }

                        // Re-fetch checkbox status after manual voice change in Voicemod Desktop
                        _ = Task.Run(async () =>
                        {
                            // After a 300 ms pause on a thread-pool thread, getCurrentVoice is
                            // asked again.
                            await Task.Delay(300);
                            await FetchCurrentVoiceAsync();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Failed to parse Voicemod response: " + ex.Message);
            }
        }

        /// <summary>
        /// Blank ids keep the previous voice. The name comes from AvailableVoices, and falls back
        /// to the id itself when the list has not loaded or lacks that id.
        /// </summary>
        private void UpdateCurrentVoice(string? id)
        {
            if (string.IsNullOrWhiteSpace(id)) return;

            CurrentVoiceId = id;
            var info = AvailableVoices.Find(v => v.Id == id);
            if (info != null)
            {
                CurrentVoiceName = info.Name;
            }
            else
            {
                CurrentVoiceName = id; // fallback
            }

            // May be called from the receive thread or from a main-thread handler, so the UI
            // refresh is always queued.
            MainThreadDispatcher.Enqueue(() =>
            {
                BoneMenuIntegration.UpdateStatusUI();
            });
        }

        /// <summary>
        /// The reply handler is stored before the request is sent, so a fast reply always finds it.
        /// The method returns after the reply or after 3 s, and exposes no result either way.
        /// </summary>
        public async Task FetchVoicesListAsync()
        {
            if (!IsConnected) return;

            string actionId = Guid.NewGuid().ToString();
            var action = new
            {
                actionID = actionId,
                payload = new
                {
                    action = "getVoices"
                },
                timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString()
            };

            // Completed by the handler; the bool it carries is not read by this method.
            var tcs = new TaskCompletionSource<bool>();

            _pendingActions[actionId] = (payload) =>
            {
                try
                {
                    // A reply without "voices" leaves AvailableVoices unchanged but still
                    // completes the wait.
                    if (payload.TryGetProperty("voices", out var voicesProp))
                    {
                        var parsedList = new List<VoiceInfo>();
                        
                        // Load current custom favorite config values
                        string[] currentFavIds = new[]
                        {
                            ModConfig.FavoriteVoice1.Value,
                            ModConfig.FavoriteVoice2.Value,
                            ModConfig.FavoriteVoice3.Value,
                            ModConfig.FavoriteVoice4.Value,
                            ModConfig.FavoriteVoice5.Value
                        };

                        // Parse user voices (standard V2 custom voices)
                        if (voicesProp.TryGetProperty("user", out var userArray) && userArray.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var v in userArray.EnumerateArray())
                            {
                                // Entries missing id or friendlyName are skipped; JSON null values
                                // become empty strings.
                                if (v.TryGetProperty("id", out var idProp) && v.TryGetProperty("friendlyName", out var nameProp))
                                {
                                    string id = idProp.GetString() ?? "";
                                    string name = nameProp.GetString() ?? "";
                                    // For example, if FavoriteVoice2 holds this id, IndexOf
                                    // returns 1, which is at least 0, so the voice is marked a
                                    // favorite.
                                    bool isFav = Array.IndexOf(currentFavIds, id) >= 0;
                                    parsedList.Add(new VoiceInfo(id, name, isFav));
                                }
                            }
                        }

                        // Update core list while preserving user settings / search queries
                        AvailableVoices = parsedList;
                        // The list was replaced as a whole just above rather than edited in place,
                        // so code still holding the old list sees it unchanged.
                        MelonLogger.Msg($"Successfully loaded {AvailableVoices.Count} voices from Voicemod.");
                        
                        // Listeners and the menu refresh run on the main thread, after
                        // AvailableVoices already holds the new list.
                        MainThreadDispatcher.Enqueue(() =>
                        {
                            OnVoicesUpdated?.Invoke();
                            BoneMenuIntegration.RefreshAvailableVoicesUI();
                        });
                    }
                    // Completes the wait even when no "voices" key was present.
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    MelonLogger.Warning("Error processing getVoices callback: " + ex.Message);
                    tcs.TrySetResult(false);
                }
            };

            // The send is not awaited; the bounded wait below covers both the send and the reply.
            _ = SendJsonMessageAsync(action);

            try
            {
                // WhenAny finishes at the reply or at 3000 ms, whichever comes first; a timeout
                // leaves the handler in _pendingActions.
                await Task.WhenAny(tcs.Task, Task.Delay(3000));
            }
            catch { }
        }

        /// <summary>
        /// Same request, handler and 3-second-wait pattern as the voice list, reading voiceId from
        /// the reply.
        /// </summary>
        public async Task FetchCurrentVoiceAsync()
        {
            if (!IsConnected) return;

            string actionId = Guid.NewGuid().ToString();
            var action = new
            {
                actionID = actionId,
                payload = new
                {
                    action = "getCurrentVoice"
                },
                timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString()
            };

            var tcs = new TaskCompletionSource<bool>();

            _pendingActions[actionId] = (payload) =>
            {
                try
                {
                    if (payload.TryGetProperty("voiceId", out var vidProp))
                    {
                        // A JSON null becomes an empty string, which UpdateCurrentVoice ignores.
                        _currentVoicemodVoiceId = vidProp.GetString() ?? "";
                        UpdateCurrentVoice(_currentVoicemodVoiceId);
                    }
                    tcs.TrySetResult(true);
                }
                catch
                {
                    tcs.TrySetResult(false);
                }
            };

            _ = SendJsonMessageAsync(action);

            try
            {
                await Task.WhenAny(tcs.Task, Task.Delay(3000));
            }
            catch { }
        }

        /// <summary>
        /// async void: the caller regains control at the first await and cannot observe failures.
        /// CurrentVoiceId is not set here; it changes only through a currentUpdated event or a
        /// getCurrentVoice reply.
        /// </summary>
        public async void SelectVoice(string voiceId, string voiceName, bool saveToConfig = true)
        {
            if (!IsConnected) return;

            var action = new
            {
                actionID = Guid.NewGuid().ToString(),
                payload = new
                {
                    voiceID = voiceId,
                    action = "loadVoice"
                },
                timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
                context = "YOUR_VOICEMOD_CLIENT_KEY"
            };

            await SendJsonMessageAsync(action);

            // The choice is saved once the send has been attempted; send errors are only logged,
            // so the save happens either way.
            if (saveToConfig)
            {
                ModConfig.LastSelectedVoice.Value = voiceId;
                ModConfig.PrefCategory.SaveToFile(false);
            }
        }

        // Voicemod reads its collection from disk: ask it for the list and the current voice again
        public async void SyncVoicesFromDisk()
        {
            // Sequential, so the list is in place before the current voice's name is resolved.
            await FetchVoicesListAsync();
            await FetchCurrentVoiceAsync();
        }

        /// <summary>
        /// Unity's integer Random.Range excludes its maximum, so with 5 voices the index is 0 to 4,
        /// chosen uniformly; the lock makes concurrent calls take turns on the generator.
        /// </summary>
        public void SelectRandomVoice()
        {
            if (AvailableVoices.Count == 0)
            {
                MelonLogger.Warning("No voices loaded to select randomly.");
                return;
            }

            int randIndex;
            lock (_randomLock)
            {
                randIndex = UnityEngine.Random.Range(0, AvailableVoices.Count);
            }

            var randomVoice = AvailableVoices[randIndex];
            SelectVoice(randomVoice.Id, randomVoice.Name, true);
        }

        /// <summary>
        /// When the socket is not open, the message is silently dropped; send errors are logged,
        /// not thrown, so awaiting this never faults.
        /// </summary>
        private async Task SendJsonMessageAsync(object message)
        {
            if (_webSocket?.State != WebSocketState.Open) return;

            try
            {
                // Anonymous objects serialize with their property names exactly as written, such
                // as actionID and voiceID.
                string json = JsonSerializer.Serialize(message);
                byte[] bytes = Encoding.UTF8.GetBytes(json);

                // Each message is sent as one text frame, with endOfMessage set to true.
                await _webSocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Failed to send WebSocket message: " + ex.Message);
            }
        }

        /// <summary>
        /// Cancelling ends the receive loop, whose finally block marks a reconnect as needed and
        /// raises the status change. Setting the socket to null makes IsConnected false at once.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _cts?.Cancel();
                _webSocket?.Dispose();
                _webSocket = null;
                MelonLogger.Msg("Disconnected from Voicemod WebSocket.");
            }
            catch { }
        }
    }
}
