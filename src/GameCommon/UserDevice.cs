/*
 * An enum of two device kinds, WebDesktop and WebMobile.
 */
namespace Common {
	public enum UserDevice {
		WebDesktop,
		WebMobile
	}
}
