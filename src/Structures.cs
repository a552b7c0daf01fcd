/*
 * Defines value-type records for a test's measurements, a project, a customer, a firmware
 * transfer, a BLE connection's handles and one open test tab. Each record keeps its data in
 * fixed-size arrays, and its constructor sizes those arrays and sets string slots to empty text
 * and date slots to the current time. TestData takes its company, technician and lab number
 * strings from saved settings and builds a CustomerData from the previous-customer setting.
 * TEST_STRUCT creates one CircleProgressBar and hands it to both a TabItem's name and the test
 * user control it builds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace DordeVan
{

   
    /// <summary>
    /// Because this is a struct holding arrays, copying a TestData copies only the array
    /// references, so both copies read and write the same Fdata, Idata, Sdata and DtData.
    /// </summary>
    public struct TestData
    {

        public CustomerData customer;
        public float[] Fdata;
        public int[] Idata;
        public string[] Sdata;
        public DateTime[] DtData;
        public bool IsDeleted;

        public enum STRINGS { COMPANY_INFO = 0, TECH_NAME = 1, JOB_ID = 2, METHOD = 3, NO_ID_STRING = 4, TEST_CONTAINER_TYPE = 5, TEST_LAB_NUMBER = 6, MIX_TYPE = 7, AGG_SOURCE = 8, SAMPLE_NUMBER = 9, SAMPLED_BY = 10, TEST_PATH = 11, END = 72 }
        // T 30 and T 329 name the same layout in two ways.
        public enum SDATA {
            /// <summary>
            /// Several names share one value, so Enum.GetName on a shared value such as 2 can
            /// return either wsID or pId.
            /// </summary>
            wsCompanyInfo = 0, weCoInfo = 0, wsTechnician = 1, weTechInit = 1, wsID = 2, pId = 2, AdditionalColumnHeading = 3,
            wsSampleSize = 4, SamSize = 4, wsLabNumber = 6, LabNum = 6, wsMixType = 7, MixType = 7, wsSource = 8, Source = 8,
            wsSampleNumber = 9, SamNumb = 9, wsSampleBy = 10, SamBy = 10, FileName = 11, CompleteFileName = 11, MassT308File = 12, MassT255File = 13
        }
        public enum INDATAS { WSID = 0, TEST_LAB_NUMBER = 1, MAX_AGGREGATE_SIZE = 2, TEST_TYPE = 3, BAG_TYPE = 4, TAB_SAVE_COUNT = 5, NUMBER_OF_SAMPLES = 6, OVEN_FACTOR = 7, END = 10 }
        public enum RESULTS {
            /// <summary>
            /// Fdata slots 22 to 305 have no name here but still exist, since the array is sized by
            /// END.
            /// </summary>
            MASS_A = 0, MASS_B = 1, MASS_D1 = 2, MASS_D2 = 3, MASS_D3 = 4, MASS_E = 5, MASS_E1 = 6, MASS_E2 = 7, MASS_C = 8, MASS_D = 9, MASS_F = 10,
            GM = 11, DENSITY = 12, PERCENT_H2O = 13, WATER_TEMP_C = 14, PERCENT_VOIDS = 15, SAM_DIA = 16, THICKNESS = 17,
            MAX_PER_H2O = 18, WATER_BASE = 19, GSE = 20, GSB = 21,
            // The TargetsLimits block, the same slots as QAQCMAFDATA 306-320.
            VMA = 306, VMA_MIN = 307, VFA = 308, MIN_VFA = 309, MAX_VFA = 310, VTM = 311, VTM2 = 312, VTM3 = 313, VTM4 = 314, VTM5 = 315,
            VTM6 = 316, VTM7 = 317, VTM8 = 318, VTM9 = 319, VTM10 = 320, END = 322
        }
        public enum DATE_DATA { TEST_DATE = 0, SAMPLE_DATE = 1, END = 2 }
        public enum TestTypes { SieveWithT30 = 6, WaterAbsorption = 7, DryUnitWeight = 9 }


        public TestData(int testType)
        {

            // Each length equals the END value of its enum: INDATAS 10, RESULTS 322, STRINGS 72,
            // DATE_DATA 2. Every named index, up to VTM10 = 320, therefore falls inside its array.
            Idata = new int[10];
            Fdata = new float[322];
            Sdata = new string[72];
            DtData = new DateTime[2];
            for (int i = 0; i < DtData.Length; i++)
                DtData[i] = DateTime.Now;
            for (int i = 0; i < Sdata.Length; i++)
                Sdata[i] = "";
            Idata[4] = 1; // bowl type
            Idata[6] = 1; // active state
            // The indexes here are plain numbers, not enum casts; index 3 is INDATAS.TEST_TYPE.
            // Reordering INDATAS would not move these writes.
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
        /// <summary>
        /// Only the string and date arrays get values; Idata and Fdata stay all zero.
        /// </summary>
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


    /// <summary>
    /// Sdata[0] holds exactly the custInfo passed in, so a null argument leaves that slot null
    /// despite the empty-text loop.
    /// </summary>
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
        /// <summary>
        /// The byte array is stored by reference, so later changes to the caller's array show
        /// through ba. cur and min start at 0 and incr at 512.
        /// </summary>
        public FIRMWAREUPDATE(byte[] BA,string scaleName,string BLEID)
        {
            scale = scaleName;
            bleId = BLEID;
            ba = BA;
            min = cur = 0;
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

        /// <summary>
        /// Only serviceGuid is set here; the characteristic, result, service and device handles
        /// stay null until assigned elsewhere.
        /// </summary>
        public CHARACTERISTICTS(Guid g)
        {

            serviceGuid = g;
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

        /// <summary>
        /// The fields are all set here; uc is assigned by the switch before the constructor ends.
        /// </summary>
        public TEST_STRUCT(int TestType,int cnt, MainWindow MW)
        {

            type = TestType;
            start = total = 0;
            dt = DateTime.Now;
            // Enum.GetName returns null when type matches no TESTS member, and the "T331" fallback
            // then names the bar. For example, an unnamed type with cnt 3 gives Name "T331_3" and
            // label "T331 3".
            string str = Enum.GetName(typeof(TESTS), type);
            
            // The WPF Name joins with an underscore because a Name cannot hold a space, while the
            // label uses a space, e.g. T27_2 and "T27 2".
            b = new CircleProgressBar() { Value = 0, Name = (str ?? "T331")+"_"+cnt.ToString(), IsTabStop = false };
            this.name = b.LabelText = (str ?? "T331") +" "+ cnt.ToString();


            // The tab takes the bar's name as both Name and Tag, so tab and bar carry the same
            // identifier.
            ti = new TabItem() {
                Name = b.Name,
                Tag = b.Name
            };



            // Each test control receives the same bar b that named the tab. Any type without a
            // case, including one with no TESTS name, gets a T331UC.
            switch (type)
            {
                case (int)TESTS.T27:
                    uc = new T27UC(MW, b);
                    break;
                case (int)TESTS.T30:
                    uc = new T30UC(MW, b);
                    break;
                case (int)TESTS.T166:
                    uc = new T166UC(MW, b);
                    break;
                case (int)TESTS.T209:
                    uc = new T209UC(MW, b);
                    break;
                case (int)TESTS.T255:
                    uc = new T255UC(MW, b);
                    break;
                case (int)TESTS.T269:
                    uc = new T269UC(MW, b);
                    break;
                case (int)TESTS.T308:
                    uc = new T308UC(MW, b);
                    break;
                case (int)TESTS.T329:
                    uc = new T329UC(MW, b);
                    break;
                 case (int)TESTS.D2726:
                    uc = new D2726UC(MW, b);
                    break;
                case (int)TESTS.D2041:
                    uc = new D2041UC(MW, b);
                    break;
                case (int)TESTS.D6752:
                    uc = new D6752UC(MW, b);
                    break;
                case (int)TESTS.QAQC:
                    uc = new QAQCUC(MW, b);
                    break;
                case (int)TESTS.QCMA:
                    uc = new QAQCMAUC(MW, b);
                    break;
                default:
                    uc = new T331UC(MW, b);
                    break;
            }

            // The control becomes the tab's content, so showing the TabItem shows that test's
            // screen.
            ti.Content = uc;

        }


    }
}
