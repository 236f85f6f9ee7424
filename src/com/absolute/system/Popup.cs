/*
 * Base behaviour for popup windows: a fade and panel rotation for showing and hiding, activation
 * that either toggles the whole object or only its input and canvases, and staggered fades of
 * sub-groups. Closing is handed to the popup manager, which decides between reset-and-deactivate
 * and destruction; the context supplies the per-popup flags that steer these choices. A popup
 * group pairs a child object with the canvas group that fades it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace com.absolute.system {
    public class Popup : MonoBehaviour {
        [SerializeField]
        protected PopupContext _context;
        public Action onClose;
        [SerializeField]
        protected CanvasGroup _canvasGroup;
        [SerializeField]
        protected GameObject _mainPanel;
        [SerializeField]
        protected List<Canvas> _canvases = new List<Canvas>();
        [SerializeField]
        protected List<PopupGroup> _groups = new List<PopupGroup>();
        [NonSerialized]
        public bool isForceClosing = false;
        [NonSerialized]
        public bool canClose = true;
        [NonSerialized]
        public bool _showing = false;
        [NonSerialized]
        public bool _active = false;
        public PopupContext context { get { return _context; } set { _context = value; } }
        public bool showing { get { return _showing; } }
        public bool active { get { return _active; } }
        /// <summary>
        /// The alpha tween runs from `to` to `from`, so showing fades 0 to 1 and hiding fades 1 to
        /// 0, both over 0.2 seconds.
        /// </summary>
        public virtual void show(bool shouldShow = true, Action onComplete = null) {
            var from = shouldShow ? 1f : 0f;
            var to = shouldShow ? 0f : 1f;
            _showing = shouldShow;
            LeanTweenType ease = shouldShow ? LeanTweenType.easeInOutQuad : LeanTweenType.easeOutQuad;
            if(shouldShow) {
                if(_mainPanel != null) {
                    LeanTween.RotateToLocal(_mainPanel, new Vector3(0,0,0), 0.2f, 0f).setEase(ease);
                }
            } else {
                if(_mainPanel != null) {
                    // Hiding turns the panel edge-on to (90, 90, 0) while it fades out.
                    LeanTween.RotateToLocal(_mainPanel, new Vector3(90f, 90f, 0f), 0.2f, 0f).setEase(ease);
                }
            }
            Action<float> alphaAction = null;
            // With no canvas group the tween still runs, with no update action, so onComplete
            // still fires.
            if(_canvasGroup != null) {
                alphaAction = (value) => {
                    _canvasGroup.alpha = value;
                };
            }
            LeanTween.ValueTo(this.gameObject, to, from, 0.2f, 0f).setEase(ease).setOnUpdate(alphaAction).setOnComplete(onComplete);
        }
        public virtual void close() {
            // When canClose is false the request is dropped, and closeAll skips such popups as
            // well.
            if(!canClose) {
                return;
            }
            PopupManager.instance.closePopup(this);
        }
        public virtual void reset() {}
        public virtual void activate(bool shouldActivate) {
            _active = shouldActivate;
            // Contexts with setActiveOnActivate switch the whole GameObject; the others stay
            // active, block no input, and only have their canvases disabled.
            if(_context.setActiveOnActivate) {
                this.gameObject.SetActive(shouldActivate);
            } else {
                if(_canvasGroup != null) {
                    _canvasGroup.interactable = shouldActivate;
                    _canvasGroup.blocksRaycasts = shouldActivate;
                }
                if(_canvases.Count > 0) {
                    for(int i = 0; i < _canvases.Count; i++) {
                        _canvases[i].enabled = shouldActivate;
                    }
                }
            }
            if(!shouldActivate) {
                Utils.leanSetTimeout(1f, () => {
                    isForceClosing = false;
                }, this.gameObject);
            }
        }
        /// <summary>
        /// Group i starts after groupDelaySeconds times i; with a 0.1 delay, three groups and 0.25
        /// each, they start at 0, 0.1 and 0.2, and onComplete runs when the last one finishes at
        /// 0.45. With no groups, onComplete is not called.
        /// </summary>
        protected virtual void showAllGroups(bool shouldShow, float timeEach = 0.25f, Action onComplete = null) {
            for(int i = 0; i < _groups.Count; i++) {
                var iter = i;
                Utils.leanSetTimeout(_context.groupDelaySeconds * i, () => {
                    showGroup(_groups[iter], shouldShow, timeEach, () => {
                        if(iter == _groups.Count - 1 && onComplete != null) {
                            onComplete();
                        }
                    });
                }, this.gameObject);
            }
        }
        protected virtual void showGroup(PopupGroup group, bool shouldShow, float time = 0.25f, Action onComplete = null) {
            var to = shouldShow ? 1f : 0f;
            if(shouldShow) {
                // The object is enabled before a fade-in and disabled only after a fade-out
                // finishes, so the fade stays visible both ways.
                group.gameObject.SetActive(true);
            }
            LeanTween.alphaCanvas(group.canvasGroup, to, time).setOnComplete(() => {
                if(!shouldShow) {
                    group.gameObject.SetActive(false);
                }
                if(onComplete != null) {
                    onComplete();
                }
            });
        }
    }
}
[Serializable]
public class PopupGroup {
    [SerializeField]
    private GameObject _gameObject;
    [SerializeField]
    private CanvasGroup _canvasGroup;
    public GameObject gameObject { get { return _gameObject; } }
    public CanvasGroup canvasGroup { get { return _canvasGroup; } }
}
