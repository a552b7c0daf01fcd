/*
 * Connects to a Bluetooth LE scale by device id, finds the GATT service matching serviceGuid0181,
 * and collects several readings from it in a fixed order. First it writes a command and reads a
 * four-byte weight, then it reads a list of names, a version byte, firmware version bytes and a
 * four-byte serial number. Each step reports progress through the shared Status property, and a
 * failed lookup or read only skips that step. ReadCharacteristic performs every uncached read and
 * returns a success flag with the bytes. The finally block disposes the service and device and
 * re-enables MainTabControl.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace DordeVan
{
    public partial class MainWindow
    {
        /// <summary>
        /// Returns (weight, value, version, names, serial). Weight stays float.MinValue when it was
        /// never read, and becomes 0 when the scale signals no response. The value item is always
        /// the empty string here.
        /// </summary>
        async Task<(float, string, byte, List<string>, string)> GetScaleData(string bleId)
        {
            float weight = float.MinValue;
            byte version = 0;
            string value = "";
            string SERIAL_NUMBER = "";
            List<string> availableNames = new List<string>();
            GattDeviceService scaleService = null;
            Status = "Getting BluetoothLEDevice";
            // A null device skips every step and sets Status to "Get Device Failed!".
            BluetoothLEDevice? bleDevice = await BluetoothLEDevice.FromIdAsync(bleId);
            try
            {
            if (bleDevice != null)
            {
                try
                {
                    Status = "Getting Services";
                    // Uncached mode queries the device itself rather than the system's cached GATT
                    // table.
                    var sgsr = await bleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                    PrintStatus(sgsr.Status, "Getting Services");
                    if (sgsr.Status == GattCommunicationStatus.Success && sgsr.Services.Count > 0)
                    {
                        Status = "Got " + sgsr.Services.Count.ToString() + " Services";
                        foreach (var gs in sgsr.Services)
                        {
                            Guid ev = gs.Uuid;
                            // The first service whose UUID matches wins. An exception during
                            // discovery is swallowed, which leaves scaleService null and leads to
                            // the "Get Service Failed" branch.
                            if (ev.Equals(serviceGuid0181))
                            {
                                Status = "Got Our Service";
                                scaleService = gs;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex){ex.ToString();}
                if (scaleService != null)
                {
                    Status = "Getting Characteristics For Weight";
                    var cgcr = await scaleService.GetCharacteristicsForUuidAsync(writeCommandGuidDAEF, BluetoothCacheMode.Uncached);
                    PrintStatus(cgcr.Status, "Get Characteristics For Command");
                    bool success;
                    byte[] output;
                    GattCharacteristic characteristic0;
                    // The weight is read only when both the command and the weight characteristics
                    // are found.
                    if (cgcr != null && cgcr.Status == GattCommunicationStatus.Success && cgcr.Characteristics.Count > 0)
                    {
                        GattCharacteristic commandCharacteristic = cgcr.Characteristics[0];
                        Status = "Getting Characteristics For Weight";
                        cgcr = await scaleService.GetCharacteristicsForUuidAsync(readMassGuidFEED);
                        PrintStatus(cgcr.Status, "Get Characteristics For Command");
                        if (cgcr != null && cgcr.Status == GattCommunicationStatus.Success && cgcr.Characteristics.Count > 0)
                        {
                            characteristic0 = cgcr.Characteristics[0];
                            Status = "Writing CMD to Read Weight";
                            // BitConverter.GetBytes on the int 0x02 gives four bytes, which are 02
                            // 00 00 00 on little-endian Windows.
                            await WriteCharacteristic(commandCharacteristic, BitConverter.GetBytes(0x02));
                            Status = "Waiting for Scale";
                            // The pause gives the scale time to respond to the command before the
                            // weight characteristic is read.
                            await Task.Delay(250);
                            Status = "Reading Weight";
                            (success, output) = await ReadCharacteristic(characteristic0);

                            if (success)
                            {
                                // The output needs at least four bytes. A shorter value makes
                                // BitConverter throw, and that exception leaves this method after
                                // the finally block runs.
                                UInt32 readData = BitConverter.ToUInt32(output, 0);
                                // 0x7FFFFFFF (int.MaxValue) is treated as the scale's no-response
                                // marker.
                                if (readData != 0x7FFFFFFF)
                                {
                                    // The raw signed integer is divided by 1000. For example,
                                    // bytes 54 1B 01 00 give 72532, which becomes 72.532.
                                    weight = (float)BitConverter.ToInt32(output, 0);
                                    weight = weight / 1000.0f;
                                }
                                else
                                {
                                    Status = "!!! No Response from the Scale !!!";
                                    MessageBox.Show("No Response from the Scale when Reading Weight", "Scale Error!");
                                    // Setting 0 here separates "scale answered with no reading"
                                    // from the float.MinValue "never read" case.
                                    weight = (float)0.0f;
                                }
                            }
                        }
                        else
                        {
                            Status = "!!! Get Characteristics For Command Failed !!!";
                        }
                    }
                    else
                    {
                        Status = "!!! Get Characteristics For Weight Failed !!!";
                    }
                    // The remaining steps run whether or not the weight step succeeded.
                    Status = "Getting Characteristics For Name";
                    cgcr = await scaleService.GetCharacteristicsForUuidAsync(supportedScalesGuid0123);
                    PrintStatus(cgcr.Status, "Get Characteristics For Name");
                    if (cgcr != null && cgcr.Status == GattCommunicationStatus.Success && cgcr.Characteristics.Count > 0)
                    {
                        GattCharacteristic characteristic1 = cgcr.Characteristics[0];

                        Status = "Reading Available Name";
                        int offset = 0;
                        (success, output) = await ReadCharacteristic(characteristic1);
                        if (success)
                        {
                            // Walks the buffer as consecutive strings. Each one advances the
                            // offset by its length plus one separator byte, so "AB" at offset 0
                            // moves the next read to offset 3. The loop ends at the first empty
                            // string GetString returns.
                            while (true)
                            {
                                string s1 = GetString(output, offset);
                                if (s1.Length == 0)
                                    break;
                                offset += s1.Length + 1;
                                availableNames.Add(s1);
                            }
                        }
                    }
                    else
                    {
                        Status = "!!! Get Characteristics For Name Failed !!!";
                    }
                    Status = "Getting Characteristics For Weight";
                    cgcr = await scaleService.GetCharacteristicsForUuidAsync(scaleTypeGuidA3BE);
                    PrintStatus(cgcr.Status, "Get Characteristics For Weight");
                    if (cgcr != null && cgcr.Status == GattCommunicationStatus.Success && cgcr.Characteristics.Count > 0)
                    {
                        characteristic0 = cgcr.Characteristics[0];
                        Status = "Reading Weight";
                        (success, output) = await ReadCharacteristic(characteristic0);
                        if (success)
                        {
                            // Only the first byte is kept, so an empty value would throw
                            // IndexOutOfRangeException.
                            version = output[0];
                        }
                    }
                    else
                    {
                        Status = "!!! Get Characteristics For Weight Failed !!!";
                    }
                    Status = "Getting Characteristics For Version";
                    cgcr = await scaleService.GetCharacteristicsForUuidAsync(GuidFwVerBEEF);
                    PrintStatus(cgcr.Status, "Get Characteristics For Version");
                    // FwVer is reset before the read, so a failed lookup or read leaves an empty
                    // list rather than values from an earlier call.
                    FwVer = new List<int>();
                    if (cgcr != null && cgcr.Status == GattCommunicationStatus.Success && cgcr.Characteristics.Count > 0)
                    {
                        characteristic0 = cgcr.Characteristics[0];
                        Status = "Reading Version";
                        (success, output) = await ReadCharacteristic(characteristic0);
                        if (success)
                        {
                            // SetFirmWareVersion receives the raw bytes.
                            SetFirmWareVersion(output);
                        }
                    }
                    else
                    {
                        Status = "!!! Get Characteristics For Version Failed !!!";
                    }
                    Status = "Getting Characteristics For Serial Number";
                    cgcr = await scaleService.GetCharacteristicsForUuidAsync(TbLinkS_IdGuidCOFE);
                    PrintStatus(cgcr.Status, "Get Characteristics For Serial Number");
                    if (cgcr != null && cgcr.Status == GattCommunicationStatus.Success && cgcr.Characteristics.Count > 0)
                    {
                        characteristic0 = cgcr.Characteristics[0];
                        Status = "Reading Serial Number";
                        (success, output) = await ReadCharacteristic(characteristic0);
                        if (success)
                        {
                            SERIAL_NUMBER = "";
                            // Exactly four bytes are taken, each cast directly to one char. The
                            // value must be at least four bytes long or the indexing throws.
                            for (int i = 0; i <= 3; i++)
                            {
                                SERIAL_NUMBER += (char) output[i];
                            }
                        }
                    }
                    else
                    {
                        Status = "!!! Get Characteristics For Serial Number Failed !!!";
                    }
                }
                else
                {
                    Status = "!!! Get Service Failed !!!";
                }
            }
            else
            {
                Status = "Get Device Failed!";
            }
            }
            finally
            {
                // Runs on success, failure or exception, releasing the service before the device.
                // It also re-enables the tab control whatever path was taken.
                scaleService?.Dispose();
                bleDevice?.Dispose();
                MainTabControl.IsEnabled = true;
            }
            return (weight, value, version, availableNames, SERIAL_NUMBER);
        }

        /// <summary>
        /// Reads a characteristic uncached. It yields (true, bytes) on success and (false, empty
        /// array) on a non-success status or an exception. An exception also shows a message box
        /// and sets Status.
        /// </summary>
        async Task<(bool, byte[])> ReadCharacteristic(GattCharacteristic ch)
        {
            byte[] output = [];
            try
            {
                var gcr = await ch.ReadValueAsync(BluetoothCacheMode.Uncached);
                if (gcr.Status == GattCommunicationStatus.Success)
                {
                    // The reader copies the whole returned buffer, so the array length matches the
                    // characteristic's value length.
                    DataReader rr = DataReader.FromBuffer(gcr.Value);
                    output = new byte[gcr.Value.Length];
                    rr.ReadBytes(output);
                    rr.Dispose();
                    Status = "Success!";
                    return (true, output);
                }
            }
            catch (Exception ex)
            {
                Status = "Reading Characteristic Failed!";
                MessageBox.Show(ex.ToString(), "Reading Characteristic Failed!");
            }
            return (false, output);
        }
    }
}
