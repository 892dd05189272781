/*
 * Declares the music playback states: stopped, fading in, playing, fading out.
 */
namespace CubeTest.Components
{
	public enum MusicState
	{
		Stopped,
		FadingIn,
		Playing,
		FadingOut
	}
}
