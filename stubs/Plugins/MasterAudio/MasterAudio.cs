// Stand-in for Master Audio (DarkTonic.MasterAudio), not the real library: the namespace only, which src/ imports without using a name from it.
namespace DarkTonic.MasterAudio
{
	internal class MasterAudioNamespace
	{
	}
}
