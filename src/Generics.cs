/*
 * Declares enums whose members serve as named indexes and codes, with no state or methods. Most
 * end in an end member; with C#'s default numbering from zero, its value equals the number of
 * members before it, so it can size an array indexed by that enum. ScaleModels is the exception,
 * since its members have explicit values. Numbered runs are laid out contiguously, so entry k of a
 * run is the run's first member plus k. Several enums repeat a member list in the same order and
 * so give equal names equal values.
 */
namespace DordeVan
{
#region t27
  //t27
  public enum PIDATA
  {
    /// <summary>
    /// unid is 0 and wsCoId is 1 here, the same values those names have in CIDATA, T269IDATA,
    /// QAQCIDATA and QAQCMAIDATA; end is 3.
    /// </summary>
    unid,
    wsCoId,
    ProjType,
    end
  }
  public enum PSDATA255
  {
    str0_255,
    end
  }
  public enum PSDATA100
  {
    ProjId_100,
    end
  }
  #endregion
  //shared
  public enum ScaleModels
  {
    /// <summary>
    /// Values are explicit: Ohaus is 5 and AD is 6, so end follows as 7 and, unlike end in the
    /// other enums, is not a member count.
    /// </summary>
    Ohaus = 5,
    AD = 6,
    end
  }
  public enum CIDATA
  {
    unid,
    wsCoId,
    end
  }
  public enum TESTS
  {
    T331,
    T209,
    T166,
    D2041,
    D2726,
    D6752,
    T30,
    T308,
    T329,
    T255,
    T269,
    T27,
    QAQC,
    QCMA,
    /// <summary>
    /// END is 14, the number of test codes listed above it.
    /// </summary>
    END
  }
  // t269
  public enum T269SDATA
  {
    CompanyInfo,
    Tech,
    ProjId,
    TestMethod,
    SampleSize,
    ContainerType,
    LabNum,
    TestDate,
    DateRec,
    SampleNum,
    SampledBy,
    savePath,
    /// <summary>
    /// GmmPath0 is 12, and each run of ten here (GmmPath, GmbPath, LAB, SNB, LAM, SNM) is
    /// contiguous, e.g. GmmPath0 + 3 = 15 = GmmPath3; end is 72.
    /// </summary>
    GmmPath0,
    GmmPath1,
    GmmPath2,
    GmmPath3,
    GmmPath4,
    GmmPath5,
    GmmPath6,
    GmmPath7,
    GmmPath8,
    GmmPath9,
    GmbPath0,
    GmbPath1,
    GmbPath2,
    GmbPath3,
    GmbPath4,
    GmbPath5,
    GmbPath6,
    GmbPath7,
    GmbPath8,
    GmbPath9,   
    LAB0,
    LAB1,
    LAB2,
    LAB3,
    LAB4,
    LAB5,
    LAB6,
    LAB7,
    LAB8,
    LAB9,
    SNB0,
    SNB1,
    SNB2,
    SNB3,
    SNB4,
    SNB5,
    SNB6,
    SNB7,
    SNB8,
    SNB9,
    LAM0,
    LAM1,
    LAM2,
    LAM3,
    LAM4,
    LAM5,
    LAM6,
    LAM7,
    LAM8,
    LAM9,
    SNM0,
    SNM1,
    SNM2,
    SNM3,
    SNM4,
    SNM5,
    SNM6,
    SNM7,
    SNM8,
    SNM9,
    end
  }
  public enum T269FDATA
  {
    /// <summary>
    /// Runs of ten go from Hb0 (0) through Dm9 (119), so Gmb0 is 50 and Gmb0 + 4 is Gmb4 = 54; C25
    /// is 120, Cpan 125 and end 130.
    /// </summary>
    Hb0,Hb1,Hb2,Hb3,Hb4,Hb5,Hb6,Hb7,Hb8,Hb9,Db0,Db1,Db2,Db3,Db4,Db5,Db6,Db7,Db8,Db9,MA0,MA1,MA2,MA3,MA4,MA5,
    MA6,MA7,MA8,MA9,MB0,MB1,MB2,MB3,MB4,MB5,MB6,MB7,MB8,MB9,WC0,WC1,WC2,WC3,WC4,WC5,WC6,WC7,WC8,WC9,Gmb0,
    Gmb1,Gmb2,Gmb3,Gmb4,Gmb5,Gmb6,Gmb7,Gmb8,Gmb9,Gmm0,Gmm1,Gmm2,Gmm3,Gmm4,Gmm5,Gmm6,Gmm7,Gmm8,Gmm9,
    V0,V1,V2,V3,V4,V5,V6,V7,V8,V9,CP0,CP1,CP2,CP3,CP4,CP5,CP6,CP7,CP8,CP9,AB0,AB1,AB2,AB3,AB4,AB5,AB6,AB7,
    AB8,AB9,Hm0,Hm1,Hm2,Hm3,Hm4,Hm5,Hm6,Hm7,Hm8,Hm9,Dm0,Dm1,Dm2,Dm3,Dm4,Dm5,Dm6,Dm7,Dm8,Dm9,C25,C26,C27,C28,
    C29,Cpan,TotMassRet, TotPerRet, TotPerPass, TotCorPerPass,
    end
  }
  public enum T269IDATA
  {
    unid,
    wsCoId,
    CuId,
    TestType,
    CurrentSample,
    TabIndx,
    NumberOfSamples,
    /// <summary>
    /// Only this position differs from QAQCIDATA and QAQCMAIDATA, which hold isCumulative at 7; the
    /// other names share positions, with end at 10.
    /// </summary>
    CalFactorInOven,
    TestId1,
    TestId2,
    end
  }
  public enum PFDATA
  {
    float0, float1, float2, float3, float4, float5, float6, float7, float8, float9,
    end
  }
  public enum PDTDATA
  {
    /// <summary>
    /// There are six members, so date6 has value 5 and end is 6.
    /// </summary>
    date0,date1,date2,date3,date4,date6,
    end
  }
  //shared
  public enum TDTDATA
  {
    startDate,
    sampleDate,
    end
  }
  public enum BAGS
  {
    I2Small, I2Large, I2float, Other
  }
  public enum SCALE_COMMANDS
  {
    /// <summary>
    /// With no end member, values run from 0 (BEGIN_OTA) to 4 (ZEOR_SCALE).
    /// </summary>
    BEGIN_OTA,
    FINISH_OTA,
    READ_WEIGHT,
    TARE_SCALE,
    ZEOR_SCALE,
  }
  //Sieve
  public enum CSDATA { CustomerInfo, end}
  //eBinder menu
  public enum SIEVEINDEXES
  {
    selectedIndex,
    mass,
    acf
  }
#region QAQC_T27
  public enum QAQCIDATA
  {
    /// <summary>
    /// The names match QAQCMAIDATA in the same order, so a value cast between the two keeps its
    /// name.
    /// </summary>
    unid,
    wsCoId,
    CuId,
    TestType,
    CurrentSample,
    TabIndx,
    NumberOfSamples,
    isCumulative,
    TestId1,
    TestId2,
    end
  }
  public enum QAQCSDATA
  {
    /// <summary>
    /// The list matches QAQCMASDATA. LAB6 is 38, and SNB0, LAM0 and SNM0 are 42, 52 and 62, the
    /// same values those names have in T269SDATA; end is 72 in all three.
    /// </summary>
    CompanyInfo, Tech, ProjName, PlantLoc, PlantCert, QcSamDate, QcSamNum,
    MixType, JmfNum, ProjNum, SampledBy,
    savePath,
    T329,T308,T30,T255,T209,
    BP1, BP2, BP3, BP4, BP5,CF1, CF2, CF3, CF4, CF5,PS1, PS2, PS3, PS4,PS5,
    T166Path0, T166Path1, T166Path2,
    Y0S,Y1S,Y2S,
    LAB6, LAB7, LAB8, LAB9, 
    SNB0, SNB1, SNB2, SNB3, SNB4, SNB5, SNB6, SNB7, SNB8, SNB9,
    LAM0, LAM1, LAM2, LAM3, LAM4, LAM5, LAM6,LAM7, LAM8, LAM9,
    SNM0, SNM1, SNM2, SNM3, SNM4, SNM5,SNM6,SNM7,SNM8,SNM9,
    end
  }
  public enum QAQCFDATA
  {
    /// <summary>
    /// Tb209A–D take 0–3 and M1S0–M1S28 take 4–32, so M1S k is M1S0 + k (M1S5 = 9); Mpan is 33.
    /// </summary>
    Tb209A,Tb209B,Tb209C,Tb209D,
    M1S0,M1S1,M1S2,M1S3,M1S4,M1S5,M1S6,M1S7,M1S8,M1S9,M1S10,
    M1S11,M1S12,M1S13,M1S14,M1S15,M1S16,M1S17,M1S18,M1S19,M1S20,
    M1S21, M1S22, M1S23, M1S24, M1S25, M1S26, M1S27, M1S28,
    Mpan,
    //step2
    CalGse, CorGsb, VMA, VFA, PGmm, Pp75, MC,
    Gmm, AvgGmb, SieveTotalMass, Ps0_075,
    /// <summary>
    /// M2S12 is 45; this run covers only 12–24, so M2S k is M2S12 + (k − 12).
    /// </summary>
    M2S12,M2S13,M2S14,M2S15,M2S16,M2S17,M2S18,M2S19,M2S20,
    M2S21, M2S22, M2S23, M2S24,
    MT308,
    //step 3
    MT30,NU,
    /// <summary>
    /// Y0, Y1 and Y2 (61, 67, 73) each head a block of six, so the same letter sits six apart
    /// across blocks, e.g. Y0B is 63 and Y1B is 69.
    /// </summary>
    Y0,Y0A,Y0B,Y0C,Y0D,Y0E,
    Y1,Y1A,Y1B,Y1C,Y1D,Y1E,
    Y2,Y2A,Y2B,Y2C,Y2D,Y2E,
    AdjBinderCon,
    //step 4
    IgnitionMb,IgnitionMV,IgnitionMbs1,IgnitionMbs2,MoistA,MoistB,
    //step 7
    JMFPba,JMFGse,JMFGsb,MDGb,JMFBinder,MT255,
    //step 8
    C0,C1,C2,C3,C4,C5,C6,C7,C8,C9,C10,
    /// <summary>
    /// C0 is 92 and the run of 29 ends at C28 = 120, with Cpan at 121; JMF0–JMF29 follow at 122–151
    /// and end is 152.
    /// </summary>
    C11,C12,C13,C14,C15,C16,C17,C18,C19,C20,
    C21, C22, C23, C24, C25, C26, C27, C28,
    Cpan,
    //step 9
    JMF0, JMF1,JMF2,JMF3,JMF4,JMF5,JMF6,JMF7,JMF8,JMF9,
    JMF10, JMF11, JMF12, JMF13, JMF14, JMF15, JMF16, JMF17, JMF18, JMF19,
    JMF20, JMF21, JMF22, JMF23, JMF24, JMF25, JMF26, JMF27, JMF28,JMF29,
    end
   }

  public enum QAQCMAIDATA
  {
    unid,
    wsCoId,
    CuId,
    TestType,
    CurrentSample,
    TabIndx,
    NumberOfSamples,
    isCumulative,
    TestId1,
    TestId2,
    end
  }
  public enum QAQCMASDATA
  {
    CompanyInfo,
    Tech,
    ProjName,
    PlantLoc,
    PlantCert,
    QcSamDate,
    QcSamNum,
    MixType,
    JmfNum,
    ProjNum,
    SampledBy,
    savePath,
    T329, T308, T30, T255, T209,
    BP1, BP2, BP3, BP4, BP5, CF1, CF2, CF3, CF4, CF5, PS1, PS2, PS3, PS4, PS5,
    T166Path0, T166Path1, T166Path2,
    Y0S, Y1S, Y2S,
    LAB6, LAB7, LAB8, LAB9,
    SNB0, SNB1, SNB2, SNB3, SNB4, SNB5, SNB6, SNB7, SNB8, SNB9,
    LAM0, LAM1, LAM2, LAM3, LAM4, LAM5, LAM6, LAM7, LAM8, LAM9,
    SNM0, SNM1, SNM2, SNM3, SNM4, SNM5, SNM6, SNM7, SNM8, SNM9,
    end
  }
  public enum QAQCMAFDATA
  {
    /// <summary>
    /// Thirty rows of ten place row r and letter position c (a = 0 … j = 9) at r × 10 + c, e.g.
    /// t12c = 122, filling 0–299.
    /// </summary>
    t0a,t0b,t0c,t0d,t0e,t0f,t0g,t0h,t0i,t0j,
    t1a, t1b, t1c, t1d, t1e, t1f, t1g, t1h, t1i, t1j,
    t2a, t2b, t2c, t2d, t2e, t2f, t2g, t2h, t2i, t2j,
    t3a, t3b, t3c, t3d, t3e, t3f, t3g, t3h, t3i, t3j,
    t4a, t4b, t4c, t4d, t4e, t4f, t4g, t4h, t4i, t4j,
    t5a, t5b, t5c, t5d, t5e, t5f, t5g, t5h, t5i, t5j,
    t6a, t6b, t6c, t6d, t6e, t6f, t6g, t6h, t6i, t6j,
    t7a, t7b, t7c, t7d, t7e, t7f, t7g, t7h, t7i, t7j,
    t8a, t8b, t8c, t8d, t8e, t8f, t8g, t8h, t8i, t8j,
    t9a, t9b, t9c, t9d, t9e, t9f, t9g, t9h, t9i, t9j,
    t10a, t10b, t10c, t10d, t10e, t10f,t10g, t10h, t10i, t10j,
    t11a, t11b, t11c, t11d, t11e, t11f, t11g, t11h, t11i, t11j,
    t12a, t12b, t12c, t12d, t12e, t12f, t12g, t12h, t12i, t12j,
    t13a, t13b, t13c, t13d, t13e, t13f, t13g, t13h, t13i, t13j,
    t14a, t14b, t14c, t14d, t14e, t14f, t14g, t14h, t14i, t14j,
    t15a, t15b, t15c, t15d, t15e, t15f, t15g, t15h, t15i, t15j,
    t16a, t16b, t16c, t16d, t16e, t16f, t16g, t16h, t16i, t16j,
    t17a, t17b, t17c, t17d, t17e, t17f, t17g, t17h, t17i, t17j,
    t18a, t18b, t18c, t18d, t18e, t18f, t18g, t18h, t18i, t18j,
    t19a, t19b, t19c, t19d, t19e, t19f, t19g, t19h, t19i, t19j,
    t20a, t20b, t20c, t20d, t20e, t20f, t20g, t20h, t20i, t20j,
    t21a, t21b, t21c, t21d, t21e, t21f, t21g, t21h, t21i, t21j,
    t22a, t22b, t22c, t22d, t22e, t22f, t22g, t22h, t22i, t22j,
    t23a, t23b, t23c, t23d, t23e, t23f, t23g, t23h, t23i, t23j,
    t24a, t24b, t24c, t24d, t24e, t24f, t24g, t24h, t24i, t24j,
    t25a, t25b, t25c, t25d, t25e, t25f, t25g, t25h, t25i, t25j,
    t26a, t26b, t26c, t26d, t26e, t26f,t26g, t26h, t26i, t26j,
    t27a, t27b, t27c, t27d, t27e, t27f, t27g, t27h, t27i, t27j,
    t28a, t28b, t28c, t28d, t28e, t28f, t28g, t28h, t28i, t28j,
    t29a, t29b, t29c, t29d, t29e, t29f, t29g, t29h, t29i, t29j,
    /// <summary>
    /// Targets and limits follow the grid, starting at 300 (Target12_5); MaLimitPP is 320 and end
    /// is 321.
    /// </summary>
    Target12_5,Target4_75,Target2_36,Target1_180,Target0_075,TargetBind,VtmTarget,VmaTarget,
    ppTarget,VfaTargetMin,VfaTargetMax,MaLimitS12_5,MaLimitS4_75,MaLimitS2_36,MaLimitS1_180,
    MaLimitS0_075,MaLimitBind,MaLimitVma,MaLimitVtm,MaLimitVfa,MaLimitPP,       
    end
  }
#endregion
}
