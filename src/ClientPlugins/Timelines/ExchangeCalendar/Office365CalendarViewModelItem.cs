/*
 * Holds one calendar's checked state, id, name and color for WPF binding. Each setter raises
 * PropertyChanged only when the new value differs, passing a property name taken from
 * StringLookup.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarViewModelItem : INotifyPropertyChanged
{
	private bool isChecked;

	private string id;

	private string name;

	private Color calendarColor;

	public bool IsChecked
	{
		get
		{
			return isChecked;
		}
		set
		{
			// Assigning an equal value changes nothing and raises no event.
			if (isChecked != value)
			{
				isChecked = value;
				OnPropertyChanged(StringLookup.GetString(15245));
			}
		}
	}

	public string Id
	{
		get
		{
			return id;
		}
		set
		{
			if (id != value)
			{
				id = value;
				OnPropertyChanged(StringLookup.GetString(14374));
			}
		}
	}

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			if (name != value)
			{
				name = value;
				OnPropertyChanged(StringLookup.GetString(14351));
			}
		}
	}

	public Color CalendarColor
	{
		get
		{
			return calendarColor;
		}
		set
		{
			if (calendarColor != value)
			{
				calendarColor = value;
				OnPropertyChanged(StringLookup.GetString(14360));
			}
		}
	}

	/// <summary>
	/// Starts with an empty delegate, so OnPropertyChanged can invoke it with no null check even
	/// when nothing has subscribed.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged = delegate { };

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	}
}
