/*
 * Holds one calendar's checked state, id, summary, brush and description for display in a list.
 * Each setter raises PropertyChanged only when the new value differs from the stored one. The
 * property names passed to the event come from StringLookup by numeric key.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

public class GoogleCalendarListItem : INotifyPropertyChanged
{
	private bool isChecked;

	private string id;

	private string summary;

	private SolidColorBrush backgroundColor;

	private string description;

	public bool IsChecked
	{
		get
		{
			return isChecked;
		}
		set
		{
			if (isChecked != value)
			{
				isChecked = value;
				OnPropertyChanged(StringLookup.GetString(29979));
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
				OnPropertyChanged(StringLookup.GetString(30420));
			}
		}
	}

	public string Summary
	{
		get
		{
			return summary;
		}
		set
		{
			if (summary != value)
			{
				summary = value;
				OnPropertyChanged(StringLookup.GetString(30425));
			}
		}
	}

	public SolidColorBrush BackgroundColor
	{
		get
		{
			return backgroundColor;
		}
		set
		{
			// Brush types do not overload !=, so this compares references: assigning a distinct
			// but identical-looking brush still raises the event.
			if (backgroundColor != value)
			{
				backgroundColor = value;
				OnPropertyChanged(StringLookup.GetString(30382));
			}
		}
	}

	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			if (description != value)
			{
				description = value;
				OnPropertyChanged(StringLookup.GetString(30361));
			}
		}
	}

	/// <summary>
	/// Starting with an empty delegate lets OnPropertyChanged invoke the event with no null check,
	/// even when nothing has subscribed.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged = delegate { };

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	}
}
