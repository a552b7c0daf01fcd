/*
 * Talks to a Bluetooth LE device by its id: it opens the device, finds the GATT service whose UUID
 * equals serviceGuid0181, takes the first characteristic matching a given UUID and writes bytes to
 * it. Read and Write run the same lookup chain of device, then services, then characteristic, and
 * report each stage through Status. Each returns an integer code naming the stage that failed.
 * Read writes with response and then reads the value back through ReadCharacteristic. Write either
 * writes with response via WriteCharacteristic or, when the device is expected to reboot, sends
 * through WriteCharacteristicNoResponse and returns 98. At the end both dispose what they opened
 * and set MainTabControl.IsEnabled back to true.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Media.Animation;
using Windows.Devices.Radios;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Security.Policy;
using static System.Net.WebRequestMethods;
using Windows.Devices.Bluetooth.Advertisement;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using Button = System.Windows.Controls.Button;
using System.Runtime.CompilerServices;
using WinRT;
using System.Linq;
using System.Threading.Tasks;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Writes data to characteristic g with response, then reads the characteristic back and
        /// returns what it read. Error codes: 0 ok, 2 characteristic not found, 3 service not
        /// found, 4 device not found, 5 the write failed or threw, 6 the read-back failed.
        /// </summary>
        async Task<(byte[], int)> Read(string bleId, Guid g, string v_reg, byte[] data)
        {
            // 0 means every stage succeeded; each failure branch below sets its own code.
            int error = 0;
            BluetoothLEDevice bleDevice = null;
            Status = "Getting BluetoothLEDevice";
            // FromIdAsync yields null when no device matches the id, and the null check below
            // turns that case into code 4.
            bleDevice = await BluetoothLEDevice.FromIdAsync(bleId);
            // Get the scale's service
            GattDeviceService scaleService = null;
            if (bleDevice != null)
            {
                try
                {
                    Status = "Getting Services";
                    // Uncached asks the device itself for its services instead of the system
                    // cache, so a changed GATT table is seen.
                    GattDeviceServicesResult result =
                    await bleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                    PrintStatus(result.Status, "Getting Services");
                    if (result.Status == GattCommunicationStatus.Success && result.Services.Count > 0)
                    {
                        Status = "Got " + result.Services.Count + " Services";
                        // Only the first service whose UUID equals serviceGuid0181 is used; if
                        // none match, scaleService stays null and the code becomes 3.
                        foreach (var service in result.Services)
                        {
                            Guid sId = service.Uuid;
                            if (sId.Equals(serviceGuid0181))
                            {
                                Status = "Got Our Service";
                                scaleService = service;
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A thrown lookup leaves scaleService null, so the branch below still reports
                    // the missing service.
                    error = 1;
                    e.ToString();
                }
                if (scaleService != null)
                {
                    Status = "Getting Uncached Characteristic";
                    GattCharacteristicsResult chrs = await scaleService.GetCharacteristicsForUuidAsync(g, BluetoothCacheMode.Uncached);//https://learn.microsoft.com/en-us/windows/uwp/devices-sensors/gatt-client
                    PrintStatus(chrs.Status, "Get Uncached Characteristic");
                    // Several characteristics can share one UUID; only the first one returned is
                    // written.
                    if (chrs != null && chrs.Status == GattCommunicationStatus.Success && chrs.Characteristics.Count > 0)
                    {
                        GattCharacteristic ch = chrs.Characteristics[0];
                        Status = "Writing value";
                        try
                        {
                            // DetachBuffer hands the written bytes over as an IBuffer; for data
                            // {0x01, 0x02} the buffer holds exactly those two bytes.
                            using var stream = new Windows.Storage.Streams.DataWriter();
                            stream.WriteBytes(data);
                            var writeSuccessful = await ch.WriteValueWithResultAsync(stream.DetachBuffer(), GattWriteOption.WriteWithResponse);
                            if (writeSuccessful.Status == GattCommunicationStatus.Success)
                            {
                                Status = "Success!";
                                (bool, byte[]) redata = await ReadCharacteristic(ch);
                                if (redata.Item1)
                                {
                                    // Only a successful read replaces data; otherwise the returned
                                    // array is still the bytes that were sent, so callers must
                                    // check the code before using it.
                                    data = redata.Item2;
                                }
                                else
                                {
                                    Status = "!!! Unable to Read Characteristic !!!!";
                                    error = 6;
                                }
                            }
                            else
                            {
                                Status = "!!! Write Characteristic With Response Failed !!!!";
                                error = 5;
                            }
                        }
                        catch (Exception ex)
                        {
                            Status = ex.ToString();
                            Status = "!!! Write Characteristic With Response Failed !!!";
                            error = 5;
                        }
                    }
                    else
                    {
                        Status = "!!! Get Characteristic Failed !!!";
                        error = 2;
                    }
                    // The service is released here, before the device that produced it is disposed
                    // below.
                    scaleService.Dispose();
                }
                else
                {
                    Status = "!!! Get Service Failed !!!";
                    error = 3;
                }
            }
            else
            {
                Status = "Get Device Failed!";
                error = 4;
            }

            bleDevice?.Dispose();
            // Runs on every path that reaches the end, whether the lookups succeeded or not.
            MainTabControl.IsEnabled = true;
            return (data, error);
        }

        async Task<int> Write(string bleId, Guid g, Boolean rebooting, byte[] data)
        {
            // Codes match Read's (0, 2, 3, 4, 5), plus 98 when a reboot write was sent.
            int error = 0;
            BluetoothLEDevice bleDevice = null;
            Status = "Getting BluetoothLEDevice";
            bleDevice = await BluetoothLEDevice.FromIdAsync(bleId);
            // Get the scale's service
            GattDeviceService scaleService = null;
            // The finally block disposes the service and device and re-enables the tab control
            // even if a call below throws.
            try
            {
            if (bleDevice != null)
            {
                try
                {
                    Status = "Getting Services";
                    GattDeviceServicesResult result =
                    await bleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                    PrintStatus(result.Status, "Getting Services");
                    if (result.Status == GattCommunicationStatus.Success && result.Services.Count > 0)
                    {
                        Status = "Got " + result.Services.Count + " Services";
                        foreach (var service in result.Services)
                        {
                            Guid sId = service.Uuid;
                            if (sId.Equals(serviceGuid0181))
                            {
                                Status = "Got Our Service";
                                scaleService = service;
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    error = 1;
                    e.ToString();
                }
                if (scaleService != null)
                {
                    Status = "Getting Uncached Characteristic";
                    GattCharacteristicsResult chrs = await scaleService.GetCharacteristicsForUuidAsync(g, BluetoothCacheMode.Uncached);//https://learn.microsoft.com/en-us/windows/uwp/devices-sensors/gatt-client
                    PrintStatus(chrs.Status, "Get Uncached Characteristic");
                    if (chrs != null && chrs.Status == GattCommunicationStatus.Success && chrs.Characteristics.Count > 0)
                    {
                        GattCharacteristic ch = chrs.Characteristics[0];
                        Status = "Writing value";
                        // A rebooting device may drop the link before answering, so the write goes
                        // through the no-response path and any exception is swallowed.
                        if (rebooting == true)
                        {
                            try
                            {
                                // The returned bool is not checked; this branch reports 98 whether
                                // or not the write succeeded.
                                await WriteCharacteristicNoResponse(ch, data);
                                Status = "!!! Device is Rebooting !!!";
                                error = 98;
                            }
                            catch
                            {
                                Status = "!!! Device is Rebooting !!!";
                                error = 98;
                            }
                        }
                        else
                        {
                            // WriteCharacteristic already shows a message box for exceptions; here
                            // only its false result is turned into code 5.
                            if (!await WriteCharacteristic(ch, data))
                            {
                                Status = "!!! Write Characteristic Failed !!!";
                                error = 5;
                            }

                        }
                    }
                    else
                    {
                        Status = "!!! Get Characteristic Failed !!!";
                        error = 2;
                    }
                }
                else
                {
                    Status = "!!! Get Service Failed !!!";
                    error = 3;
                }
            }
            else
            {
                Status = "Get Device Failed!";
                error = 4;
            }
            }
            finally
            {
                scaleService?.Dispose();
                bleDevice?.Dispose();
                MainTabControl.IsEnabled = true;
            }
            return error;
        }

        /// <summary>
        /// Returns true only when the write with response reports Success. A non-success status
        /// returns false without any message, while an exception is shown in a message box and also
        /// gives false.
        /// </summary>
        async Task<bool> WriteCharacteristic(GattCharacteristic ch, byte[] data)
        {
            try
            {
                using var stream = new Windows.Storage.Streams.DataWriter();

                stream.WriteBytes(data);

                var result = await ch.WriteValueWithResultAsync(stream.DetachBuffer(), GattWriteOption.WriteWithResponse);

                if (result.Status == GattCommunicationStatus.Success)
                {
                    Status = "Success!";

                    stream.Dispose();
                    // The true result is held back by 100 ms, so back-to-back successful calls are
                    // spaced at least that far apart.
                    await Task.Delay(100);
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString(), "Write Characteristic Failed!");
            }

            return false;
        }

        /// <summary>
        /// Writes data with WriteValueAsync and returns true on Success status, false on any other
        /// status.
        /// </summary>
        async Task<bool> WriteCharacteristicNoResponse(GattCharacteristic ch, byte[] data)
        {
            try
            {
                using var stream = new Windows.Storage.Streams.DataWriter();
                stream.WriteBytes(data);

                var writeSuccessful = await ch.WriteValueAsync(stream.DetachBuffer());

                if (writeSuccessful == GattCommunicationStatus.Success)
                {
                    Status = "Success!";
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception whose text contains "operation was canceled." is taken as the
                // device dropping the link to reboot, so it returns true. The match is
                // case-sensitive and includes the period. Any other exception text goes to Status
                // and the result is false.
                if (ex.ToString().Contains("operation was canceled."))
                {
                    Status = "!!! Device is Rebooting !!!";
                    return true;
                }
                else { 
                Status = ex.ToString();
                }
            }
            return false;
        }
    }
}
