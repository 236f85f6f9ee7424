/*
 * Holds the game-wide singleton that owns shared configuration lists and contexts, exposed through
 * getters, and the state machine for lobby, waiting room and game. switchState runs the old
 * state's end handler, records it as lastState, runs the new state's start handler and raises
 * StateChangedEvent with both. startBingoGame moves to the waiting room, loads the location's
 * sound bundle and enters IN_GAME once the waiting room calls back. Ending IN_GAME destroys the
 * game and unloads its bundle after a short delay. Settings and generated-game save data are
 * loaded in Awake and persisted through PlayerPrefs or their own save methods.
 */
using UnityEngine;
using System.Collections.Generic;
using com.absolute;
using com.absolute.data;

namespace com.absolute.system
{
	public class MainGame : MonoBehaviour
	{
		public enum GameState
		{
			NONE = 0,
			MAIN_LOBBY,
			WAITING_ROOM,
			IN_GAME,
			ROUND_RESULTS
		}

		public delegate void OnStateChanged(GameState oldState, GameState newState);

		private static MainGame _instance;

		//---------------------------------------
		// Data
		//---------------------------------------
		[SerializeField] private UserInfo _userInfo;
		[SerializeField] private GameState _state;
		[SerializeField] private bool _clearPlayerPrefs;

		[SerializeField] private List<AchievementContext> _achievements = new List<AchievementContext>();
		[SerializeField] private List<WeeklyAchievementContext> _weeklyAchievements = new List<WeeklyAchievementContext>();
		[SerializeField] private List<IAPContext> _iaps = new List<IAPContext>();

		[SerializeField] private SettingsContext _settingsContext;
		[SerializeField] private PlayerSettingsContext _playerSettingsContext;
		/// <summary>
		/// Default context kept when PlayerPrefs holds no saved settings.
		/// </summary>
		[SerializeField] private PushNotificationsContext _pushNotificationsContext = new PushNotificationsContext(string.Empty);

		[SerializeField] private List<Material> _daubMaterials = new List<Material>();
		[SerializeField] private List<BackerContext> _backers = new List<BackerContext>();
		[SerializeField] private List<Material> _avatarMaterials = new List<Material>();
		[SerializeField] private List<LeaderboardRewardContext> _leaderboardRewardContexts = new List<LeaderboardRewardContext>();

		[SerializeField] private ContentContext _contentContext;
		[SerializeField] private ChestMaterials _chestMaterials;
		[SerializeField] private GameObject _gameRoomPrefab;

		/// <summary>
		/// Updated only on an actual state change, so it always differs from the current state
		/// after the first switch.
		/// </summary>
		private GameState _lastState;

		//---------------------------------------
		// Models
		//---------------------------------------
		private LocationContext _currentLocation;
		/// <summary>
		/// Assigned only in setSoundContext's bundle-load callback and cleared by endInGameState's
		/// delayed cleanup.
		/// </summary>
		private LocationSoundContext _currentSoundContext;
		
		//---------------------------------------
		// Events
		//---------------------------------------
		private bool _initialized;
		private bool _subscribedToEvents;
		
		public event OnStateChanged StateChangedEvent;

		public static MainGame instance
		{
			get { return _instance; }
		}

		private UserInfo userInfo
		{
			get { return _userInfo; }
		}

		public GameState state
		{
			get { return _state; }
		}
		
		public List<AchievementContext> achievements
		{
			get { return _achievements; }
		}

		public List<WeeklyAchievementContext> weeklyAchievements
		{
			get { return _weeklyAchievements; }
		}

		public List<IAPContext> iaps
		{
			get { return _iaps; }
		}
		
		public SettingsContext settingsContext
		{
			get { return _settingsContext; }
		}

		public PlayerSettingsContext playerSettingsContext
		{
			get { return _playerSettingsContext; }
		}

		public PushNotificationsContext pushNotificationsContext
		{
			get { return _pushNotificationsContext; }
		}

		public List<Material> daubMaterials
		{
			get { return _daubMaterials; }
		}

		public List<BackerContext> backers
		{
			get { return _backers; }
		}
		
		public List<Material> avatarMaterials
		{
			get { return _avatarMaterials; }
		}

		public List<LeaderboardRewardContext> leaderboardRewardContexts
		{
			get { return _leaderboardRewardContexts; }
		}
		
		public ContentContext contentContext
		{
			get { return _contentContext; }
		}

		public ChestMaterials chestMaterials
		{
			get { return _chestMaterials; }
		}
		
		public GameObject GameRoomPrefab
		{
			get { return _gameRoomPrefab; }
		}

		public GameState lastState
		{
			get { return _lastState; }
		}
		
		public LocationContext currentLocation
		{
			get { return _currentLocation; }
		}
		
		public LocationSoundContext currentSoundContext
		{
			get { return _currentSoundContext; }
		}

		//---------------------------------------
		// MonoBehaviour
		//---------------------------------------
		private void Awake()
		{
			_instance = this;

			// Loaded in Awake, so these settings are in place before any Start method in the scene
			// runs.
			_playerSettingsContext.load();
			_gamesGeneratedSaveContext.load();
			loadPushNotificationSettings();
		}

		private void Start()
		{
			IAPManager.create();
			// Replaces the serialized reference with the UserInfo singleton; subscribeToEvents
			// must come after it, since it skips a null _userInfo.
			_userInfo = UserInfo.instance;
			
			subscribeToEvents(true);
			
			// Enters the lobby before login is finalized and before the loading screen starts
			// fading out.
			switchState(GameState.MAIN_LOBBY);
			
			_userInfo.finalizeLogin();

			if (Login.instance != null)
			{
				Login.instance.hide();
			}
			
			PostLoginManager.instance.Execute();
		}
		
		private void Update()
		{
			//If back is hit and we're on the main lobby, quit the app
			if (Input.GetKeyDown(KeyCode.Escape) && _state == GameState.MAIN_LOBBY)
			{
				Application.Quit();
			}
		}

		private void OnApplicationPause(bool paused)
		{
			if (!UserInfo.instance.loggedIn)
			{
				return;
			}

			if (paused)
			{
				// Saves on every pause as well as on quit, but only for a logged-in user.
				UserInfo.instance.save(false);
			}
			else
			{
				//Make sure that we don't do this when the game opens
				if (PostLoginManager.instance.Complete)
				{
					UserInfo.instance.checkBroadcasts();
				}
			}
		}

		private void OnApplicationQuit()
		{
			UserInfo.instance.save(false);
		}

		//---------------------------------------
		// Events
		//---------------------------------------
		private void subscribeToEvents(bool subscribe)
		{
			// Guard so the handler is attached at most once and removed only if it was attached.
			if (_subscribedToEvents == subscribe)
			{
				return;
			}
			
			_subscribedToEvents = subscribe;
			if (subscribe)
			{
				if (_userInfo != null)
				{
					_userInfo.UserLoggedInEvent += onUserLoggedIn;
				}
			}
			else
			{
				if (_userInfo != null)
				{
					_userInfo.UserLoggedInEvent -= onUserLoggedIn;
				}
			}
		}
		
		private void onUserLoggedIn()
		{
		}
		
		//---------------------------------------
		// State
		//---------------------------------------
		private void startState()
		{
			// NONE and ROUND_RESULTS have no start handler.
			switch (_state)
			{
				case GameState.IN_GAME:
					startInGameState();
					break;
				case GameState.WAITING_ROOM:
					startWaitingRoomState();
					break;
				case GameState.MAIN_LOBBY:
					startMainLobbyState();
					break;
			}
		}
		
		private void endState()
		{
			// Only IN_GAME and MAIN_LOBBY need cleanup; leaving WAITING_ROOM does nothing here.
			switch (_state)
			{
				case GameState.IN_GAME:
					endInGameState();
					break;
				case GameState.MAIN_LOBBY:
					endMainLobbyState();
					break;
			}
		}
		
		/// <summary>
		/// Requesting the current state does nothing: no handler runs and no event fires. endState
		/// must run before _state changes because it dispatches on the old value.
		/// </summary>
		public void switchState(GameState stateToStart)
		{
			if (_state == stateToStart)
			{
				return;
			}
			
			endState();
			_lastState = _state;
			_state = stateToStart;
			startState();
			
			if (StateChangedEvent != null)
			{
				StateChangedEvent(_lastState, _state);
			}
		}
		
		private void startWaitingRoomState()
		{
		}
		
		private void startInGameState()
		{
		}
		
		private void startMainLobbyState()
		{
			//Update the broadcast if we are coming from a round results type game
			if (_lastState == GameState.ROUND_RESULTS || _lastState == GameState.IN_GAME)
			{
				UserInfo.instance.checkBroadcasts();
			}
			
			MainLobby.instance.activate(true);
		}
		
		private void endInGameState()
		{
			// Nothing is cleaned up when no BingoGame exists.
			if (BingoGame.instance != null)
			{
				BingoGame.instance.activate(false);
				
				// Destruction and the audio bundle unload wait .1 s after deactivation. A new game
				// may have set its own game, location and sound context by then, so the finished
				// game's are kept for it, and a new game's bundle is left loaded.
				BingoGame game = BingoGame.instance;
				LocationContext location = _currentLocation;
				LocationSoundContext soundContext = _currentSoundContext;
				Utils.leanSetTimeout(.1f, () => 
				{
					Destroy(game.gameObject);

					// _state and _currentLocation are read when the timeout fires, so they
					// describe whatever game follows, while location is the finished one.
					if (_state == GameState.WAITING_ROOM && _currentLocation.audioBundleName == location.audioBundleName)
					{
						return;
					}
					AssetBundleManager.instance.Unload(location.audioBundleName, true);
					if (_currentSoundContext == soundContext)
					{
						_currentSoundContext = null;
					}
				}, gameObject);
			}
		}
		
		private void endMainLobbyState()
		{
			MainLobby.instance.activate(false);
		}

		//---------------------------------------
		// Gameplay
		//---------------------------------------
		public void startBingoGame(LocationContext location, int cards, int betPerCard, bool maxBet)
		{
			// Switching first runs the previous state's end handler. endInGameState captures
			// _currentLocation before the next line overwrites it, so its delayed cleanup refers
			// to the finished game's location.
			switchState(GameState.WAITING_ROOM);

			_currentLocation = location;
			setSoundContext(location);

			// After the waiting room calls back, a .75 delay passes before IN_GAME starts and the
			// game is initialised with the same arguments.
			WaitingRoom.openBingoGame(() =>
			{
				Utils.leanSetTimeout(.75f, () =>
				{
					switchState(GameState.IN_GAME);
					BingoGame.instance.init(location, cards, betPerCard, maxBet);

				}, null);
			});

			// The location's numeric value is stored under lastLocation.
			PlayerPrefs.SetInt("lastLocation", (int)location.location);
		}

		private void setSoundContext(LocationContext location)
		{
			LocationContext loc = location;

			// A downloaded level may borrow another location's sounds; a level whose alternate is
			// itself uses its own.
			if (location.isDownloadedLevel && location.alternateSoundContext != location.location)
			{
				loc = DownloadManager.instance.locations.Find(delegate(LocationContext obj) 
				{
					return obj.location == location.alternateSoundContext;
				});

				//If for some reason we don't have the alternate, try the fallback
				if (loc == null)
				{
					loc = DownloadManager.instance.locations.Find(delegate(LocationContext obj) 
					{
						return obj.location == location.alternateSoundContextFallback;
					});
				}
			}
			
			// Downloaded bundles are read from persistentDataPath and built-in ones from
			// streamingAssetsPath, chosen by the location that actually supplies the sounds.
			string assetBundlePath = loc.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;
			AssetBundleManager.instance.loadBundleAsset(loc.audioBundleName, assetBundlePath, "SoundContext.prefab", (GameObject bundleObject) =>
			{
				// A missing prefab retries with the HOTSPRINGS location; a prefab whose component
				// has no context leaves _currentSoundContext unchanged.
				if (bundleObject != null)
				{
					LocationSoundContext context = bundleObject.GetComponent<SoundContextComponent>().context;
					
					if (context != null)
					{
						_currentSoundContext = context;
					}
				}
				else
				{
					setSoundContext(DownloadManager.instance.locations.Find(delegate(LocationContext obj) 
					{
						return obj.location == LocationContext.Location.HOTSPRINGS;
					}));
				}
			});
		}

		//---------------------------------------
		// Push Notifications
		//---------------------------------------
		private void loadPushNotificationSettings()
		{
			// Without a saved entry, the default context from the field initializer stays in
			// place.
			if (!PlayerPrefs.HasKey("PushNotificationSettings"))
			{
				return;
			}

			_pushNotificationsContext = JsonUtility.FromJson<PushNotificationsContext>(PlayerPrefs.GetString("PushNotificationSettings"));
		}

		public void savePushNotificationSettings()
		{
			// Serialized with JsonUtility, the same format loadPushNotificationSettings reads
			// back.
			PlayerPrefs.SetString("PushNotificationSettings", JsonUtility.ToJson(_pushNotificationsContext));
		}
		
		//---------------------------------------
		// Save fill-in data
		//---------------------------------------
		[SerializeField] private GamesGeneratedSaveContext _gamesGeneratedSaveContext = new GamesGeneratedSaveContext();
		
		public void setGameGeneratedSaveData(int cards_, int bet_, GameGeneratedSaveContext save_)
		{
			// Stored under the card count and bet, then written out at once rather than waiting
			// for a later save.
			_gamesGeneratedSaveContext.setData(cards_, bet_, save_);
			_gamesGeneratedSaveContext.save();
		}
		
		public GameGeneratedSaveContext getGameGeneratedSaveData(int cards_, int bet_)
		{
			return _gamesGeneratedSaveContext.getData(cards_, bet_);
		}
		
		//----------------------------------------
		//IAPs
		//----------------------------------------
		public List<IAPContext> getIapsByType(CurrencyContext.CurrencyType type)
		{
			// FindAll returns a new list, empty when no IAP has the type, so changing it does not
			// alter iaps.
			return iaps.FindAll((IAPContext iap) => 
			{
				return iap.iaptype == type;
			});
		}
	}
}
