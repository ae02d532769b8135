using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Effects
{
    /// <summary>
    /// Makes an element glow in the colour of a state. View models expose a GlowState per action
    /// (for example ConnectGlowState); a view binds it with
    /// effects:GlowBehavior.GlowState="{Binding ConnectGlowState}".
    /// </summary>
    public class GlowBehavior
    {
        /// <summary>
        /// What the last run of an action came to. Stop (the default) shows no glow.
        /// </summary>
        public enum GlowState
        {
            /// <summary>Off: nothing to show, or a running action has ended.</summary>
            Stop,
            /// <summary>The action succeeded.</summary>
            Success,
            /// <summary>The action failed.</summary>
            Error,
            /// <summary>The action runs, or a stop request was registered.</summary>
            Active,
            /// <summary>Something waits for the user (changed locally, reboot needed); pulses.</summary>
            Anim,
            /// <summary>The user cancelled the action.</summary>
            Canceled
        }

        public static readonly DependencyProperty GlowStateProperty =
            DependencyProperty.RegisterAttached("GlowState", typeof(GlowState), typeof(GlowBehavior), new PropertyMetadata(GlowState.Stop, OnGlowStateChanged));

        public static GlowState GetGlowState(DependencyObject element)
        {
            return (GlowState)element.GetValue(GlowStateProperty);
        }

        public static void SetGlowState(DependencyObject element, GlowState value)
        {
            element.SetValue(GlowStateProperty, value);
        }

        private static void OnGlowStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;

            var state = (GlowState)e.NewValue;
            if (state == GlowState.Stop)
            {
                element.Effect = null;
                return;
            }

            var glow = new DropShadowEffect
            {
                ShadowDepth = 0,
                BlurRadius = 15,
                Color = state switch
                {
                    GlowState.Success => Colors.LimeGreen,
                    GlowState.Error => Colors.Red,
                    GlowState.Active => Colors.DeepSkyBlue,
                    GlowState.Canceled => Colors.Gray,
                    _ => Colors.Orange,
                }
            };
            if (state == GlowState.Anim)
                glow.BeginAnimation(DropShadowEffect.OpacityProperty, new DoubleAnimation(1, 0.2, new Duration(System.TimeSpan.FromSeconds(0.8))) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever });
            element.Effect = glow;
        }
    }
}

namespace RTLSStart.Effects
{
    /// <summary>
    /// Inside RTLSStart.*, the name Effects means this namespace; this makes
    /// Effects.GlowBehavior.GlowState reach the same states there.
    /// </summary>
    public class GlowBehavior : global::Effects.GlowBehavior
    {
    }
}
