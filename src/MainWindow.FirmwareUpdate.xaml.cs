/*
 * Drives one firmware transfer to a Bluetooth LE device from a BackgroundWorker's DoWork event,
 * using the FIRMWAREUPDATE passed as the worker argument for the device id, the image bytes, the
 * packet size and the current offset. The handler is async void, so the worker regains control at
 * the first incomplete await. Results therefore reach the window only through DispatchProgress,
 * which reports progress and the final outcome, and AbortUpdateAsync, which reports each failure.
 * The GATT characteristics are looked up once at the start and may be looked up again after a
 * failed packet write. The text collected in errMsg along the way is appended to the final
 * message, whether the update succeeds or fails.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace DordeVan
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs one firmware update: opens the device, finds service 0181 and its DAEF, FEED and
        /// ABCD characteristics, writes 0 to DAEF to start, streams the image to ABCD, compares
        /// FEED's checksum with the local byte sum, then writes 1 to DAEF to apply. Each failure
        /// ends in AbortUpdateAsync with a code: 1 device, 2 services, 3 service, 4 to 6
        /// characteristics, 7 start, 8 checksum read, 9 checksum mismatch, 10 packet write, 11 no
        /// DAEF to apply with, 9999 exception.
        /// </summary>
        private async void BackgroundWorker_DoWork(object? sender, System.ComponentModel.DoWorkEventArgs e) {
            // A missing sender or argument ends the handler silently, with no progress or abort
            // report.
            if (sender == null || e.Argument == null) { return; }
            // The argument must be a FIRMWAREUPDATE, and this cast sits outside the try block, so
            // a bad argument is not routed to AbortUpdateAsync.
            FIRMWAREUPDATE fup = (FIRMWAREUPDATE)e.Argument;
            GattCharacteristic? abcdCharacteristic = null;
            GattCharacteristic? daefCharacteristic = null;
            GattCharacteristic? feedCharacteristic = null;
            BluetoothLEDevice? bluetoothLEDevice = null;
            // One-based packet number used only in progress and error text; after the send loop it
            // ends one past the last packet sent.
            int i = 1;
            // Collects the checksum value read back from FEED.
            List<uint> readCheckSums = new List<uint>();
            // Diagnostic log that the retry path fills in and every later abort or completion
            // message carries along.
            string errMsg = "";
            try {
                DispatchProgress("Getting Device", fup, 0);

                // The using statement disposes the device opened here when the block exits,
                // including through the early returns inside it.
                using (var device = bluetoothLEDevice = await BluetoothLEDevice.FromIdAsync(fup.bleId)) {
                    if (bluetoothLEDevice != null) {
                        Status = "Getting Services";
                        // Uncached makes Windows query the device itself rather than reuse service
                        // data it already holds.
                        var gattServicesResult = await bluetoothLEDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                        if (gattServicesResult.Status == GattCommunicationStatus.Success && gattServicesResult.Services.Count > 0) {
                            foreach (var srv in gattServicesResult.Services) {
                                // Only the first service whose UUID matches is used; the return
                                // after its branch keeps the "service failed" abort below from
                                // also running.
                                if (srv.Uuid.Equals(serviceGuid0181)) {
                                    Status = "Getting Characteristics For Command";
                                    var charResult = await srv.GetCharacteristicsForUuidAsync(writeCommandGuidDAEF, BluetoothCacheMode.Uncached);
                                    if (charResult != null && charResult.Status == GattCommunicationStatus.Success && charResult.Characteristics.Count > 0) {
                                        daefCharacteristic = charResult.Characteristics[0];

                                        // The FEED lookup happens only after DAEF is found, so a
                                        // failure here aborts with code 5 and no packets have been
                                        // sent.
                                        Status = "Getting Characteristics For Weight"; charResult = await srv.GetCharacteristicsForUuidAsync(readMassGuidFEED, BluetoothCacheMode.Uncached);
                                        // Running sum of every byte in every packet sent, later
                                        // compared with the value the device reports.
                                        uint readCheckSum = 0;
                                        if (charResult != null && charResult.Status == GattCommunicationStatus.Success && charResult.Characteristics.Count > 0) {
                                            feedCharacteristic = charResult.Characteristics[0];

                                            Status = "Getting Characteristics For Update"; charResult = await srv.GetCharacteristicsForUuidAsync(TbLinkS_Sn_BleIdGuidABCD, BluetoothCacheMode.Uncached);
                                            if (charResult != null && charResult.Status == GattCommunicationStatus.Success && charResult.Characteristics.Count > 0) {
                                                abcdCharacteristic = charResult.Characteristics[0];

                                                DispatchProgress("Starting Update", fup, 0);
                                                // BitConverter.GetBytes(0) produces four zero bytes,
                                                // and sending them is the start command; packets are
                                                // streamed only if this write reports success.
                                                var wroteIt = await WriteCharacteristic(daefCharacteristic, BitConverter.GetBytes(0));
                                                if (wroteIt) {
                                                    // Ceiling division gives the packet count, for
                                                    // example 1000 bytes in 128-byte packets: 1000/128 =
                                                    // 7, and 7*128 = 896 < 1000, so numLoops becomes 8.
                                                    var numLoops = (fup.ba.Length / fup.incr);
                                                    if ((numLoops * fup.incr) < fup.ba.Length) { numLoops++; }
                                                    while (true) {
                                                        DispatchProgress("Sending Packet " + i + " of " + numLoops, fup, 0);
                                                        // On the last packet count shrinks to the bytes
                                                        // left, for example 1000 - 896 = 104.
                                                        int count = fup.incr;
                                                        if (fup.incr + fup.cur > fup.ba.Length) {
                                                            count = fup.ba.Length - fup.cur;
                                                        }
                                                        // The buffer is always a full incr bytes long, so
                                                        // the last packet carries zero padding after the
                                                        // copied data; zeros add nothing to the sum, which
                                                        // therefore equals the sum of the image bytes.
                                                        var bytes = new byte[fup.incr];
                                                        Array.Copy(fup.ba, fup.cur, bytes, 0, count);
                                                        foreach (var b in bytes) {
                                                            readCheckSum += ((uint)b);
                                                        }
                                                        // Each packet gets up to three write attempts, with
                                                        // a 1 ms pause before each one and a 50 ms pause
                                                        // after a failure.
                                                        for (int ii = 0; ii < 3; ii++) {
                                                            if (abcdCharacteristic != null) {
                                                                await Task.Delay(1);
                                                                if (await WriteCharacteristic(abcdCharacteristic, bytes)) {
                                                                    break;
                                                                } else {
                                                                    await Task.Delay(50);
                                                                    // A third failure aborts with code 10 and leaves the
                                                                    // handler; the diagnostics below run only after the
                                                                    // first or second failure.
                                                                    if (ii == 2) {
                                                                        await AbortUpdateAsync("Writing Packet Failed! " + i + " of " + numLoops + "\n\n" + errMsg, fup, 10, daefCharacteristic);
                                                                        return;
                                                                    }
                                                                }
                                                                // Reopens the device only if the reference has
                                                                // become null; otherwise it just records that the
                                                                // device was still present.
                                                                if (bluetoothLEDevice == null) {
                                                                    errMsg += "Device=null " + ii + "\n";

                                                                    var deviceLE = await BluetoothLEDevice.FromIdAsync(fup.bleId);
                                                                    bluetoothLEDevice = deviceLE;
                                                                } else {
                                                                    errMsg += "Device was not null " + ii + "\n";
                                                                }
                                                                if (daefCharacteristic != null) {
                                                                    errMsg += "DAEF was not null " + ii + "\n";
                                                                }
                                                                if (abcdCharacteristic != null) {
                                                                    errMsg += "ABCD was not null " + ii + "\n";
                                                                }
                                                                if (feedCharacteristic != null) {
                                                                    errMsg += "FEED was not null " + ii + "\n";
                                                                }
                                                                // Repeats the service and characteristic lookup so
                                                                // that the next attempt writes through freshly
                                                                // obtained characteristics; each step that fails
                                                                // adds a line to errMsg instead of aborting.
                                                                if (bluetoothLEDevice != null) {
                                                                    var gattServicesResult2 = await bluetoothLEDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                                                                    if (gattServicesResult2.Status == GattCommunicationStatus.Success && gattServicesResult2.Services.Count > 0) {
                                                                        bool found = false;
                                                                        foreach (var srv2 in gattServicesResult2.Services) {
                                                                            if (srv2.Uuid.Equals(serviceGuid0181)) {
                                                                                var charResult2 = await srv2.GetCharacteristicsForUuidAsync(writeCommandGuidDAEF, BluetoothCacheMode.Uncached);
                                                                                if (charResult2 != null && charResult2.Status == GattCommunicationStatus.Success && charResult2.Characteristics.Count > 0) {
                                                                                    daefCharacteristic = charResult2.Characteristics[0];

                                                                                    charResult2 = await srv2.GetCharacteristicsForUuidAsync(readMassGuidFEED, BluetoothCacheMode.Uncached);
                                                                                    if (charResult2 != null && charResult2.Status == GattCommunicationStatus.Success && charResult2.Characteristics.Count > 0) {
                                                                                        feedCharacteristic = charResult2.Characteristics[0];

                                                                                        charResult2 = await srv2.GetCharacteristicsForUuidAsync(TbLinkS_Sn_BleIdGuidABCD, BluetoothCacheMode.Uncached);
                                                                                        if (charResult2 != null && charResult2.Status == GattCommunicationStatus.Success && charResult2.Characteristics.Count > 0) {
                                                                                            abcdCharacteristic = charResult2.Characteristics[0];
                                                                                            // found is set only when all three characteristics
                                                                                            // are obtained again, not merely when the service
                                                                                            // matches.
                                                                                            found = true;
                                                                                            errMsg += "Got ABCD, DAEF, and FEED" + ii + "\n";
                                                                                        } else {
                                                                                            errMsg += "Get ABCD from Uuid failed " + ii + "\n";
                                                                                        }
                                                                                    } else {
                                                                                        errMsg += "Get FEED from Uuid failed " + ii + "\n";
                                                                                    }
                                                                                } else {
                                                                                    errMsg += "Get DAEF from Uuid failed " + ii + "\n";
                                                                                }
                                                                            }
                                                                        }
                                                                        if (!found) {
                                                                            errMsg += "Get Service Uuid failed " + ii + "\n";
                                                                        }
                                                                    } else {
                                                                        errMsg += "Get Services failed " + ii + "\n";
                                                                    }
                                                                } else {
                                                                    errMsg += "Device still null " + ii + "\n";
                                                                }
                                                            } else {
                                                                errMsg += "ABCD WAS NULL ON WRITE! " + ii + "\n";
                                                            }
                                                        }

                                                        // These steps run after a successful write; a packet
                                                        // that fails all three attempts returns from the
                                                        // handler before reaching them.
                                                        i++;
                                                        fup.cur += count;
                                                        bytes = null;
                                                        // The loop ends once the offset reaches the image
                                                        // length; with the 1000-byte example, offsets 0,
                                                        // 128, …, 896 are sent and cur ends at 1000.
                                                        if (fup.cur >= fup.ba.Length) { break; }

                                                    }

                                                    // The checksum is read once, after all packets, not
                                                    // per packet.
                                                    DispatchProgress("Reading CheckSum " + i + " of " + numLoops, fup, 0);
                                                    if (feedCharacteristic != null) {
                                                        // ReadCharacteristic returns a success flag in Item1
                                                        // and the raw value bytes in Item2.
                                                        var answer = await ReadCharacteristic(feedCharacteristic);
                                                        if (answer.Item1) {
                                                            // Reads the first four bytes in the machine's byte
                                                            // order; a reply shorter than four bytes makes
                                                            // BitConverter throw, which the outer catch reports
                                                            // with code 9999.
                                                            uint sum = BitConverter.ToUInt32(answer.Item2, 0);
                                                            readCheckSums.Add(sum);
                                                            if (readCheckSum != sum) {
                                                                var err = "CS FAILED! Sending Packet " + i + " of " + numLoops + " Expected: " + readCheckSum + " Received: " + sum;
                                                                // On a mismatch the apply command is never written;
                                                                // the error text shows both sums.
                                                                await AbortUpdateAsync(err + "\n\n" + errMsg, fup, 9, daefCharacteristic);
                                                                return;
                                                            } else {
                                                                DispatchProgress("Finishing Update", fup, 0);
                                                                try {
                                                                    if (daefCharacteristic != null) {
                                                                        // BitConverter.GetBytes(1) yields four bytes holding
                                                                        // the value 1, written without waiting for a
                                                                        // response.
                                                                        await WriteCharacteristicNoResponse(daefCharacteristic, BitConverter.GetBytes(1));
                                                                        // BT Module should reboot itself
                                                                        DispatchProgress("Firmware Update Complete!\n\n" + errMsg, fup, 99);
                                                                    } else {
                                                                        // This path reports code 11 through DispatchProgress
                                                                        // directly, not through AbortUpdateAsync.
                                                                        DispatchProgress("ERROR! DAEF=NULL!\n\n" + errMsg, fup, 11);
                                                                    }
                                                                } catch {
                                                                    // Any exception from the apply write is still
                                                                    // reported as completion, with code 99.
                                                                    DispatchProgress("Firmware Update Complete\n\n" + errMsg, fup, 99);
                                                                    // BT module will have rebooted.
                                                                }
                                                            }
                                                        } else {
                                                            // From the start command onward, each abort passes
                                                            // daefCharacteristic; the earlier aborts pass null.
                                                            await AbortUpdateAsync("Reading CheckSum FAILED! " + i + " of " + numLoops + "\n\n" + errMsg, fup, 8, daefCharacteristic);
                                                        }
                                                    } else {
                                                        // FEED can only be null here if the lookup during a
                                                        // retry replaced it.
                                                        await AbortUpdateAsync("ERROR! FEED=NULL!\n\n" + errMsg, fup, 8, daefCharacteristic);
                                                    }
                                                } else {
                                                    await AbortUpdateAsync("Starting Update Failed!\n\n" + errMsg, fup, 7, null);
                                                }
                                            } else {
                                                await AbortUpdateAsync("Get Chararacteristic Update Failed\n\n" + errMsg, fup, 6, null);
                                            }
                                        } else {
                                            await AbortUpdateAsync("Get Chararacteristic Weight Failed!\n\n" + errMsg, fup, 5, null);
                                        }
                                    } else {
                                        await AbortUpdateAsync("Get Chararacteristic Command Failed!\n\n" + errMsg, fup, 4, null);
                                    }
                                    // Returns after the matching service is handled, so the
                                    // "service failed" abort below is reached only when no service
                                    // matched.
                                    return;
                                }
                            }
                            // Reached when services were listed but none had the 0181 UUID.
                            await AbortUpdateAsync("Get The Service Failed!\n\n" + errMsg, fup, 3, null);
                        } else {
                            await AbortUpdateAsync("Get Services Failed!\n\n" + errMsg, fup, 2, null);
                        }
                    } else {
                        await AbortUpdateAsync("Get Device Failed!\n\n" + errMsg, fup, 1, null);
                    }
                }
            } catch (Exception ex) {
                // Catches exceptions thrown by any awaited device call inside the try and reports
                // the full exception text with code 9999.
                await AbortUpdateAsync(ex.ToString(), fup, 9999, null);
            }
        }
    }
}
