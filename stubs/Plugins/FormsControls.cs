// Stand-in for AnimationNavigationPage's FormsControls.Base: page animations. On a phone its
// renderer draws them; this headless stand-in shows pages without animating.
using Xamarin.Forms;

namespace FormsControls.Base
{
    public enum AnimationDuration { Short, Medium, Long }

    public enum AnimationSubtype { Default, FromLeft, FromRight, FromTop, FromBottom }

    public interface IPageAnimation
    {
        AnimationDuration Duration { get; set; }
        AnimationSubtype Subtype { get; set; }
    }

    public interface IAnimationPage
    {
        IPageAnimation PageAnimation { get; }
        void OnAnimationStarted(bool isPopAnimation);
        void OnAnimationFinished(bool isPopAnimation);
    }

    public class SlidePageAnimation : IPageAnimation
    {
        public AnimationDuration Duration { get; set; } = AnimationDuration.Medium;
        public AnimationSubtype Subtype { get; set; } = AnimationSubtype.Default;
    }

    public class AnimationNavigationPage : NavigationPage
    {
        public AnimationNavigationPage(Page root) : base(root) { }
    }
}
