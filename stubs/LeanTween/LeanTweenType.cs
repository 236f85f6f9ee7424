// Stand-in for LeanTweenType (Dented Pixel's LeanTween): the eases and loop kinds the game uses.
public enum LeanTweenType
{
	notUsed,
	linear,
	easeOutQuad,
	easeInQuad,
	easeInOutQuad,
	easeOutQuint,
	easeInSine,
	easeOutSine,
	easeInOutSine,
	easeOutExpo,
	easeOutCirc,
	easeOutBounce,
	easeInBack,
	easeOutBack,
	easeInElastic,
	easeOutElastic,
	once,
	clamp,
	pingPong
}
