/*
 * Runs the startup loading screen as a fixed chain of states: USER, FACEBOOK, VERSION, BROADCAST
 * and SCENE. Each state is entered through switchState and left when its work calls processNext.
 * Entering USER also starts loading the Lobby scene in the background, with activation held back.
 * Each state raises a target percentage, and Update eases the shown percentage toward it and
 * slides the text along the loading balls. Activation is released once the display nears 100%. The
 * object survives the scene change and is destroyed only after both hide and close have run, in
 * either order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using com.absolute;
using com.absolute.system;
using com.absolute.data;
using System.Collections;
using TMPro;
using System.Collections.Generic;

public class Login : MonoBehaviour
{
	/// <summary>
	/// Declaration order is the loading order; the loading property treats any state before SCENE
	/// as still loading.
	/// </summary>
	private enum LoadingState
	{
		USER = 0,
		FACEBOOK,
		VERSION,
		BROADCAST,
		SCENE,

		MAX
	}

	private static Login _instance;

	[SerializeField] private Canvas _canvas;
	[SerializeField] private CanvasGroup _canvasGroup;
	[SerializeField] private Camera _camera;

	[SerializeField] private ParticleSystem _particles;

	[SerializeField] private TMP_Text _loadingText;
	[SerializeField] private TMP_Text _percentageText;
	[SerializeField] private List<LoadingBingoBall> _loadingBalls = new List<LoadingBingoBall>();

	private VersionCheckAction _versionAction;
	private Broadcast _broadcast;

	private LoadingState _state;

	private AsyncOperation _loadSceneOp;

	/// <summary>
	/// Shown value and the value it eases toward, both as fractions from 0 to 1.
	/// </summary>
	private float _currentLoadingPercentage;
	private float _targetLoadingPercentage;
	private int _lastBall = 0;

	private bool _isShowing = true;
	/// <summary>
	/// Destruction needs both flags: hide clears _isShowing, close sets _canClose, and whichever
	/// finishes last destroys the object.
	/// </summary>
	private bool _canClose = false;


	public static Login instance
	{
		get
		{
			return _instance;
		}
	}

	public VersionCheckAction versionAction
	{
		get
		{
			return _versionAction;
		}
	}

	public Broadcast broadcast
	{
		get
		{
			return _broadcast;
		}
	}

	public bool loading { get { return _state < LoadingState.SCENE; } }

	private void Awake()
	{
		_instance = this;

		// Keeps the loading screen alive across the Lobby scene load, where MainGame.Start later
		// calls hide.
		DontDestroyOnLoad(this);

		Input.multiTouchEnabled = false;

		// Sets LeanTween's capacity to 1000 simultaneous tweens.
		LeanTween.init(1000);
	}

	private void Start()
	{
		_camera.clearFlags = CameraClearFlags.SolidColor;

		UUIDManager.instance.init();

		switchState(LoadingState.USER);
	}

	private void Update()
	{
    //check which state and set target percentages here
    switch (_state)
		{
			case LoadingState.USER:
				// Lerp by a deltaTime fraction covers a share of the remaining gap each frame, so
				// the shown value approaches the target without passing it. USER eases at half the
				// speed of the next three states.
				_currentLoadingPercentage = Mathf.Lerp(_currentLoadingPercentage, _targetLoadingPercentage, Time.deltaTime * .25f);
				break;
			case LoadingState.FACEBOOK:
				_currentLoadingPercentage = Mathf.Lerp(_currentLoadingPercentage, _targetLoadingPercentage, Time.deltaTime * .5f);
				break;
			case LoadingState.VERSION:
				_currentLoadingPercentage = Mathf.Lerp(_currentLoadingPercentage, _targetLoadingPercentage, Time.deltaTime * .5f);
				break;
			case LoadingState.BROADCAST:
				_currentLoadingPercentage = Mathf.Lerp(_currentLoadingPercentage, _targetLoadingPercentage, Time.deltaTime * .5f);
				break;
			case LoadingState.SCENE:

				if (_loadSceneOp != null)
				{
					// While activation is held back, Unity stops progress at .9, so dividing by .9
					// maps the load to 0..1 and the target onto .8..1. For example, progress .45
					// gives .5 and a target of .9.
					float adjLoaderCur = _loadSceneOp.progress / .9f;
					_targetLoadingPercentage = Mathf.Clamp(.8f + (adjLoaderCur * .2f), .8f, 1f);
					_currentLoadingPercentage = Mathf.Lerp(_currentLoadingPercentage, _targetLoadingPercentage, Time.deltaTime);
				}
				break;
		}

		_percentageText.text = string.Format("{0}%", Mathf.Clamp((_currentLoadingPercentage * 100), 0, 100).ToString("n0"));

		// Each fifth of the bar is one ball: .45 / .2 = 2.25 selects ball 2, the third. The clamp
		// keeps 100% on ball 4, so five balls must be assigned in the inspector.
		int ball = Mathf.Clamp(Mathf.FloorToInt(_currentLoadingPercentage / .2f), 0, 4);

		if (ball != _lastBall)
		{
			_loadingBalls[ball].show();
			_lastBall = ball;
		}

		Vector3 destPos = _loadingBalls[ball].transform.position;
		float interpX = Mathf.Lerp(_percentageText.transform.position.x, destPos.x, Time.deltaTime * 5);
		_percentageText.transform.position = new Vector3(interpX, _percentageText.transform.position.y, 0);

		// Only the SCENE target goes above .8, so this point is reached only after loadMainScene
		// has set _loadSceneOp. Releasing activation lets the Lobby scene replace this one.
		if (_currentLoadingPercentage >= .99f)
		{
			_loadSceneOp.allowSceneActivation = true;
		}
	}
	
	private void switchState(LoadingState state_)
	{
		_state = state_;
		handleStateChange();
	}

	/// <summary>
	/// Advances one state; BROADCAST leads to SCENE, which has no successor because Update alone
	/// drives it.
	/// </summary>
	private void processNext()
	{
		switch (_state)
		{
			case LoadingState.USER:
				switchState(LoadingState.FACEBOOK);
				break;
			case LoadingState.FACEBOOK:
				switchState(LoadingState.VERSION);
				break;
			case LoadingState.VERSION:
				switchState(LoadingState.BROADCAST);
				break;
			case LoadingState.BROADCAST:
				switchState(LoadingState.SCENE);
				break;
		}
	}

	private void handleStateChange()
	{
		Utils.log(string.Format("LOADING: {0}", _state));
		switch (_state)
		{
			case LoadingState.USER://Get user
				{
					// Starting the scene load in the first state lets it overlap all the network
					// steps.
					StartCoroutine(loadMainScene());

					_targetLoadingPercentage = .4f;
					
					UserInfo.instance.restore(processNext);
				} 
				break;
			case LoadingState.FACEBOOK://Get Facebook User
				{
					_targetLoadingPercentage = .5f;

					// Nothing is fetched here, so the chain moves on at once after the target is
					// raised.
					processNext();
				}
				break;
			case LoadingState.VERSION://Get version info
				{
					_targetLoadingPercentage = .6f;

                    AbsoluteWebServices.instance.checkVersion((VersionCheckMessageResponse response) =>
                    {
                        _versionAction = response.versionAction;
                        if (response.jsonAction == JsonVersionCheckAction.UPDATE_NEEDED)
                        {
                            // When the server reports newer config, the downloadable content is
                            // updated with the given config and md5 before the downloaded
                            // locations are added.
                            DownloadManager.instance.downloadContext.updateDownloadableContent(response.json_config, response.md5, () =>
                            {
                                DownloadManager.instance.addDownloadedContent();
                                processNext();
                            });
                        }
                        else
                        {
                            DownloadManager.instance.addDownloadedContent();
                            processNext();
                        }
                    },
					(string code, string error) =>
					{
						//Add whatever local downloaded locations we may have
						DownloadManager.instance.addDownloadedContent();
						
						// The failure path also advances, so a failed version check never stops
						// loading.
						processNext ();
					});
				}
				break;
			case LoadingState.BROADCAST://get Broadcast
				{
					_targetLoadingPercentage = .8f;

					UserInfo.instance.getBroadcast((Broadcast broadcast_) =>
					{
						_broadcast = broadcast_;
						processNext();
					});
				}
                break;
		}
	}
	
	private void onLocationsUpdatedComplete()
	{
		// Removes itself first, so it runs once per subscription.
		DownloadManager.instance.LocationsUpdatedEvent -= onLocationsUpdatedComplete;
		processNext();
	}
	
	IEnumerator loadMainScene()
	{
		_loadSceneOp = SceneManager.LoadSceneAsync("Lobby");
		_loadSceneOp.allowSceneActivation = false;
		
		yield return _loadSceneOp;
	}

	public void hide()
	{
		// Fades the canvas group alpha from 1 to 0, then disables the canvas and particles. The
		// object is destroyed here only if close was already called.
		LeanTween.ValueTo(gameObject, 1, 0, .5f, .75f).setOnUpdate((float value) =>
		{ 
			_canvasGroup.alpha = value;
		}).setOnComplete(() => 
		{
			_isShowing = false;

			_canvas.enabled = false;
			_particles.Stop();

			if (_canClose)
			{
				close ();
			}
		});
	}

	public void close()
	{
		_canClose = true;

		// If hide has not finished yet, its completion handler performs the destroy instead.
		if (!_isShowing)
		{
			Destroy (gameObject);
		}
	}
}
