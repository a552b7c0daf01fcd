/*
 * Holds one test as a bindable record: a file path, mix type, JMF number, enabled and valid flags,
 * and four ten-slot arrays for test values, their per-slot validity, JMF values and limits. Each
 * setter stores its value and then raises PropertyChanged with its own property name.
 */
namespace DordeVan;
using System.ComponentModel;
using System.IO;

public class QAQCtest : INotifyPropertyChanged
{
	public QAQCtest ()
	{
		_fp = _mix = _jmfNo = string.Empty;
		_enabled = _valid = false;
		_testValues = new float[10];
		_valueValid = new bool[10];
		_testJmfValues = new float[10];
		_testJmfLimits = new float[10];
	}

	/// <summary>
	/// Both flags start from the same valid argument, so a test created invalid also starts
	/// disabled; the arrays get length 10, as in the parameterless constructor.
	/// </summary>
	public QAQCtest (string path, string mix, string jmfNo, bool valid)
	{
		_fp = path;
		_mix = mix;
		_jmfNo = jmfNo;
		_enabled = _valid = valid;
		_testValues = new float[10];
		_valueValid = new bool[10];
		_testJmfValues = new float[10];   
        _testJmfLimits = new float[10];
	}

	private bool[] _valueValid;
	public bool[] Value_Valid
	{
		get { return _valueValid; }
		// Only replacing the whole array notifies listeners; writing an element in place, such as
		// setting slot 3 to true, raises no event.
		set
		{
			_valueValid = value;
			OnPropertyChanged ("Value_Valid");
		}
	}

	private float[] _testValues;
	public float[] Test_Values
	{
		get { return _testValues; }
		set
		{
			_testValues = value;
			OnPropertyChanged ("Test_Values");
		}
	}

	private float[] _testJmfValues;
    public float[] Test_JmfValues
    {
        get { return _testJmfValues; }
        set
        {
            _testJmfValues = value;
            OnPropertyChanged("Test_JmfValues");
        }
    }

	private float[] _testJmfLimits;
	public float[] Test_LimitValues
	{
		get { return _testJmfLimits; }
		set
		{
			_testJmfLimits = value;
			OnPropertyChanged ("Test_LimitValues");
		}
	}

	private bool _enabled;
	public bool TestEnabled
	{
		get { return _enabled; }
		set
		{
			_enabled = value;
			OnPropertyChanged ("TestEnabled");
		}
	}

	private bool _valid;
	public bool TestValid
	{
		get { return _valid; }
		set
		{
			_valid = value;
			OnPropertyChanged ("TestValid");
		}
	}

	/// <summary>
	/// Computed from TestFilePath through Path.GetFileName, so a path ending in a folder separator
	/// yields an empty name.
	/// </summary>
	public string TestFileName
	{
		get { return Path.GetFileName (_fp); }
		set
		{
			OnPropertyChanged ("TestFileName");
		}
	}

	private string _mix;
	public string TestMixType
	{
		get { return _mix; }
		set
		{
			_mix = value;
			OnPropertyChanged ("TestMixType");
		}
	}

	private string _fp;
	public string TestFilePath
	{
		get { return _fp; }
		set
		{
			_fp = value;
			OnPropertyChanged ("TestFilePath");
		}
	}

	private string _jmfNo;
	public string TestJMFNo
	{
		get { return _jmfNo; }
		set
		{
			_jmfNo = value;
			OnPropertyChanged ("TestJMFNo");
		}
	}

	// OnPropertyChanged stuff
	public event PropertyChangedEventHandler? PropertyChanged;
	/// <summary>
	/// The null-conditional invoke means nothing happens while no handler is attached.
	/// </summary>
	protected void OnPropertyChanged (string info)
	{
		PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (info));
	}

}
