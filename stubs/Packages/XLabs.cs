// Stand-in for XLabs (Core, Forms, Forms.Charting, Platform, IoC): the check box, radio button, chart,
// data point and device that the shared code uses. The device is a fixed phone.
using System;
using Xamarin.Forms;

namespace XLabs
{
	public class EventArgs<T> : EventArgs
	{
		public EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}
}

namespace XLabs.Forms.Controls
{
	/// <summary>A label showing "[x]" or "[ ]" and its text; a tap toggles it.</summary>
	public class CheckBox : ContentView
	{
		readonly Label label = new Label();
		bool isChecked;
		string defaultText;

		public CheckBox()
		{
			Content = label;
			GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = !Checked) });
			ShowState();
		}

		public event EventHandler<EventArgs<bool>> CheckedChanged;

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				ShowState();
				CheckedChanged?.Invoke(this, new EventArgs<bool>(value));
			}
		}

		public string DefaultText { get { return defaultText; } set { defaultText = value; ShowState(); } }

		void ShowState()
		{
			label.Text = ((isChecked ? "[x] " : "[ ] ") + defaultText).TrimEnd();
		}
	}

	/// <summary>A label showing "(o)" or "( )" and its text; a tap checks it.</summary>
	public class CustomRadioButton : ContentView
	{
		readonly Label label = new Label();
		bool isChecked;
		string text;

		public CustomRadioButton()
		{
			Content = label;
			GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = true) });
			ShowState();
		}

		public event EventHandler<EventArgs<bool>> CheckedChanged;

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				ShowState();
				CheckedChanged?.Invoke(this, new EventArgs<bool>(value));
			}
		}

		public string Text { get { return text; } set { text = value; ShowState(); } }

		public Color TextColor { get { return label.TextColor; } set { label.TextColor = value; } }

		void ShowState()
		{
			label.Text = ((isChecked ? "(o) " : "( ) ") + text).TrimEnd();
		}
	}
}

namespace XLabs.Forms.Charting.Controls
{
	public class Chart : View
	{
	}

	public class DataPoint
	{
		public DataPoint(string label, double value)
		{
			Label = label;
			Value = value;
		}

		public string Label { get; set; }

		public double Value { get; set; }
	}
}

namespace XLabs.Platform.Device
{
	public interface IDevice
	{
		string Name { get; }

		IDisplay Display { get; }
	}

	public interface IDisplay
	{
		double ScreenSizeInches();
	}

	/// <summary>The phone the host stands in for.</summary>
	public class HostDevice : IDevice, IDisplay
	{
		public string Name => "AndroidHost";

		public IDisplay Display => this;

		public double ScreenSizeInches() => 5.5;
	}
}

namespace XLabs.Ioc
{
	public static class Resolver
	{
		static readonly XLabs.Platform.Device.IDevice device = new XLabs.Platform.Device.HostDevice();

		public static T Resolve<T>() where T : class
		{
			return device as T;
		}
	}
}
