// Stand-in for Android on this machine: Android.Views, Android.Widget and Android.Graphics, with
// only what the app calls. Views come from the layout the activity inflates; a change of a
// view's visibility is printed as "view <id> <visible|invisible|gone>".
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum ImportantForAutofill
    {
        Auto = 0,
        Yes = 1,
        No = 2
    }

    public class View
    {
        internal ViewStates visibility;
        internal string IdName;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public float Alpha { get; set; } = 1;
        public ImportantForAutofill ImportantForAutofill { get; set; }

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (value != visibility) Console.WriteLine($"view {IdName ?? Id.ToString()} {value.ToString().ToLowerInvariant()}");
                visibility = value;
            }
        }

        /// <summary>
        /// The colour is dropped here, while Android paints it as the view's background.
        /// </summary>
        public void SetBackgroundColor(Color color) { }

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        /// <summary>Runs the action on the UI thread, after what is queued there now.</summary>
        public bool Post(Action action)
        {
            Device.Post(action);
            return true;
        }

        internal virtual IEnumerable<View> All() => new[] { this };

        internal View Find(int id) => All().FirstOrDefault(v => v.Id == id);
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child) => children.Add(child);

        public void RemoveView(View view) => children.Remove(view);

        internal override IEnumerable<View> All() => new[] { this }.Concat(children.ToList().SelectMany(c => c.All()));
    }

    /// <summary>Animations end at once: the property takes its final value.</summary>
    public class ViewPropertyAnimator
    {
        private readonly View view;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        /// <summary>
        /// The duration is ignored and the animator returned as is, while Android uses it as the
        /// animation's length.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;

        public ViewPropertyAnimator Alpha(float value)
        {
            view.Alpha = value;
            return this;
        }
    }

    public class Window
    {
        /// <summary>
        /// Does nothing here, while Android sets the status bar to that colour.
        /// </summary>
        public void SetStatusBarColor(Color color) { }
    }
}

namespace Android.Widget
{
    public class RelativeLayout : Android.Views.ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }

        public Drawable Drawable { get; private set; }

        /// <summary>
        /// Ignored here, while Android lets the ImageView fit its bounds to the drawable's aspect
        /// ratio.
        /// </summary>
        public void SetAdjustViewBounds(bool adjustViewBounds) { }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }
}

namespace Android.Graphics
{
    /// <summary>Nothing is drawn here, so a colour keeps no value.</summary>
    public struct Color
    {
        public static Color Transparent => new Color();

        public static Color Rgb(int red, int green, int blue) => new Color();
    }

    public class Bitmap
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };

        public sealed class Config
        {
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas
    {
        public Canvas(Bitmap bitmap)
        {
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public int IntrinsicWidth => -1;
        public int IntrinsicHeight => -1;

        public void SetBounds(int left, int top, int right, int bottom) { }

        public void Draw(Canvas canvas) { }
    }

    public class BitmapDrawable : Drawable
    {
        /// <summary>
        /// Nothing sets it in this stub, so it is always null, while Android's BitmapDrawable
        /// returns the bitmap it draws.
        /// </summary>
        public Bitmap Bitmap { get; }
    }

    /// <summary>The frames of an animation-list; Start prints them.</summary>
    public class AnimationDrawable : Drawable
    {
        private readonly string name;
        private readonly string[] frames;

        internal AnimationDrawable(string name, string[] frames)
        {
            this.name = name;
            this.frames = frames;
        }

        public void Start() => Console.WriteLine($"animation {name} started: {string.Join(", ", frames)}");
    }
}
