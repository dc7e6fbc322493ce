/// <summary>
/// The pointer event a button callback is bound to (ButtonExtensions.setPointerEvent).
/// </summary>
public enum PointerEventType {
	PointerDown,
	PointerUp,
	PointerClick
}
