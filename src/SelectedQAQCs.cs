/*
 * Groups a collection of tests with one shared JMF number, mix type, and ten-slot JMF value and
 * limit arrays, the same length as each test's arrays; every setter raises PropertyChanged with
 * its property's name.
 */
namespace DordeVan;
using System.Collections.ObjectModel;
using System.ComponentModel;

public class SelectedQAQCs : INotifyPropertyChanged
{
	public SelectedQAQCs ()
	{
		QAQCTests = [];
		_jmfMixType = string.Empty;
		_jmfNo = string.Empty;
		_jmfValues = new float[10];
		_jmfLimits = new float[10];
	}

    /// <summary>
    /// Adding or removing tests is reported through the collection's own change events, but
    /// assigning a new collection raises no PropertyChanged.
    /// </summary>
    public ObservableCollection<QAQCtest> QAQCTests { get; set; }

	private float[] _jmfValues;
	public float[] JMF_Values
	{
		get { return _jmfValues; }
		set
		{
			_jmfValues = value;
			OnPropertyChanged ("JMF_Values");
		}
	}

	private float[] _jmfLimits;
	public float[] JMF_Limits
	{
		get { return _jmfLimits; }
		set
		{
			_jmfLimits = value;
			OnPropertyChanged ("JMF_Limits");
		}
	}

	private string _jmfNo;
	public string JMF_No
	{
		get { return _jmfNo; }
		set
		{
			_jmfNo = value;
			OnPropertyChanged ("JMF_No");
		}
	}

	private string _jmfMixType;
	public string JMF_MixType
	{
		get { return _jmfMixType; }
		set
		{
			_jmfMixType = value;
			OnPropertyChanged ("JMF_MixType");
		}
	}

	// OnPropertyChanged stuff
	public event PropertyChangedEventHandler? PropertyChanged;
	protected void OnPropertyChanged (string info)
	{
		PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (info));
	}

}
