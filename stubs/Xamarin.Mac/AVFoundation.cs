// Stand-in for Apple's AVFoundation framework (Xamarin.Mac binding), which exists only on macOS:
// nothing is played, AVPlayer.Play just reports the file it would play.
using AppKit;
using Foundation;

namespace AVFoundation
{
    public class AVAsset : NSObject { }

    public class AVUrlAsset(NSUrl url) : AVAsset
    {
        public NSUrl Url { get; } = url;
    }

    public class AVPlayerItem(AVAsset asset) : NSObject
    {
        public AVAsset Asset { get; } = asset;
    }

    public class AVPlayer(AVPlayerItem item) : NSObject
    {
        public AVPlayerItem CurrentItem { get; } = item;

        public void Play()
        {
            Host.Print("[AVPlayer] play: " + (CurrentItem?.Asset as AVUrlAsset)?.Url?.Path);
        }
    }
}
