using System;
using System.Windows;
using System.Windows.Controls;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace DordeVan
{

   
    /// <summary>
    /// Copying this struct copies only the array references, so all copies share and change the
    /// same data.
    /// </summary>
    public struct TestData
    {

        public CustomerData customer;
        public float[] Fdata;
        public int[] Idata;
        public string[] Sdata;
        public DateTime[] DtData;
        public bool IsDeleted;


        public TestData(int testType)
        {

            Idata = new int[10];
            Fdata = new float[322];
            Sdata = new string[72];
            DtData = new DateTime[2];
            for (int i = 0; i < DtData.Length; i++)
                DtData[i] = DateTime.Now;
            // Every text slot starts as "" so none is null before the settings below fill some.
            for (int i = 0; i < Sdata.Length; i++)
                Sdata[i] = "";
            Idata[4] = 1; // bowl type
            Idata[6] = 1; // active state
            Idata[3] = testType;
            Idata[7] = 1; // moisture disabled
            // start customer info
            Sdata[0] = DordeVan.Properties.Settings1.Default.CoInfo;
            Sdata[1] = DordeVan.Properties.Settings1.Default.Tech;
            Sdata[6] = DordeVan.Properties.Settings1.Default.LabNumber;
            // end customer info
            Sdata[3] = "Method 'A'";
            Sdata[5] = "Type 'A' Bowl";
            IsDeleted = false;
            customer = new CustomerData(DordeVan.Properties.Settings1.Default.PrevCustomer);

        }

    }

    public struct ProjData
    {

        public float[] Fdata;
        public int[] Idata;
        public string[] Sdata100;
        public string[] Sdata255;
        public DateTime[] DtData;
        public bool isDeleted;
        public ProjData(int projType)
        {
            Idata = new int[3];
            Fdata = new float[10];
            Sdata100 = new string[1];
            Sdata255 = new string[1];
            DtData = new DateTime[6];
            for (int i = 0; i < DtData.Length; i++)
                DtData[i] = DateTime.Now;
            for (int i = 0; i < Sdata100.Length; i++)
                Sdata100[i] = "";
            for (int i = 0; i < Sdata255.Length; i++)
                Sdata255[i] = "";
            isDeleted = false;
        }

    }


    public struct CustomerData
    {

        public int[] Idata;
        public string[] Sdata;
        public bool IsDeleted;

        public CustomerData(string custInfo)
        {

            Idata = new int[2];
            Sdata = new string[1];

            for (int i = 0; i < Sdata.Length; i++)
                Sdata[i] = "";

            // custInfo is stored as given, so a null argument leaves a null entry.
            Sdata[0] = custInfo;
            IsDeleted = false;
            
        }
    }

    public struct FIRMWAREUPDATE
    {
        public int min, cur, incr;
        public string scale;
        public string bleId;
        public byte[] ba;
        public string ProgStr;
        public FIRMWAREUPDATE(byte[] BA,string scaleName,string BLEID)
        {
            scale = scaleName;
            bleId = BLEID;
            // The array is kept by reference, not copied.
            ba = BA;
            min = cur = 0;
            // With a step of 512, a 2000-byte image spans offsets 0, 512, 1024 and 1536, the last
            // piece 464 bytes.
            incr = 512;
            ProgStr = "";
        }
    }

    public struct CHARACTERISTICTS
    {

        public Guid serviceGuid;
        public GattCharacteristic feed;
        public GattCharacteristicsResult daef;
        public GattDeviceService gattService;
        public BluetoothLEDevice bleDevice;

        public CHARACTERISTICTS(Guid g)
        {

            serviceGuid = g;
            // Only the service Guid is known here; every Bluetooth handle starts null.
            feed = null;
            daef = null;
            gattService = null;
            bleDevice = null;

        }

    }

    public struct TEST_STRUCT
    {

        public Control uc;
        public string name;
        public CircleProgressBar b;
        public int type;
        public int start, total;
        public DateTime dt;
        public TabItem ti;

        public TEST_STRUCT(int TestType,int cnt, MainWindow MW)
        {

            type = TestType;
            start = total = 0;
            dt = DateTime.Now;
            // Enum.GetName returns null for a type not defined in TESTS. Such a type is labelled
            // "T331" and falls to T331UC in the default case, so label and panel agree.
            string str = Enum.GetName(typeof(TESTS), type);
            
            // The WPF Name joins with an underscore because a Name cannot hold a space, while the
            // label uses a space, e.g. MICRO_2 and "MICRO 2".
            b = new CircleProgressBar() { Value = 0, Name = (str ?? "T331")+"_"+cnt.ToString(), IsTabStop = false };
            this.name = b.LabelText = (str ?? "T331") +" "+ cnt.ToString();


            // The tab takes the progress bar's name as its Name and Tag so the two can be matched.
            ti = new TabItem() {
                Name = b.Name,
                Tag = b.Name
            };



            switch (type)
            {
                case (int)TESTS.MICRO:
                    uc = new T27UC(MW, b);
                    break;
                case (int)TESTS.PET:
                    uc = new T30UC(MW, b);
                    break;
                case (int)TESTS.STEAM:
                    uc = new T166UC(MW, b);
                    break;
                case (int)TESTS.ALLERGEN:
                    uc = new T209UC(MW, b);
                    break;
                case (int)TESTS.SSS:
                    uc = new T255UC(MW, b);
                    break;
                case (int)TESTS.WOOD:
                    uc = new T269UC(MW, b);
                    break;
                case (int)TESTS.GLUTEN:
                    uc = new T308UC(MW, b);
                    break;
                case (int)TESTS.ALUM:
                    uc = new T329UC(MW, b);
                    break;
                 case (int)TESTS.BPA:
                    uc = new D2726UC(MW, b);
                    break;
                case (int)TESTS.NP:
                    uc = new D2041UC(MW, b);
                    break;
                case (int)TESTS.MPF:
                    uc = new D6752UC(MW, b);
                    break;
                case (int)TESTS.QAQC:
                    uc = new QAQCUC(MW, b);
                    break;
                case (int)TESTS.MEAT:
                    uc = new QAQCMAUC(MW, b);
                    break;
                default:
                    uc = new T331UC(MW, b);
                    break;
            }

            ti.Content = uc;

        }


    }
}
