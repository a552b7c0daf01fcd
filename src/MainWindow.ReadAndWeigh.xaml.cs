/*
 * Reads a value from a Bluetooth LE scale and zeroes it or reads its weight, as two async methods
 * of the main window. Both methods follow the same path: open the device by id, list its GATT
 * services without using the cache, and keep the first one whose UUID equals serviceGuid0181. One
 * method then reads a caller-chosen characteristic and returns its raw bytes. The other writes
 * commands to the command characteristic and reads the weight characteristic. Progress goes to the
 * Status property throughout, and the helpers ReadCharacteristic, WriteCharacteristic and
 * PrintStatus do the GATT reads, writes and status reporting.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices.JavaScript;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Windows.Devices.WiFi;
using Windows.UI.Popups;
using System.Drawing;
using System.Drawing.Printing;
using Color = System.Drawing.Color;
using System.Windows.Threading;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using Windows.Storage;
using System.IO.Compression;
using Windows.Security.Cryptography.DataProtection;
using Windows.Media.Protection.PlayReady;
using System.Windows.Media.Animation;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;
using DordeVan;
using Windows.Storage.Pickers;
using System.Runtime.InteropServices;

namespace DordeVan
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
    /// <summary>
    /// Returns a success flag and the raw bytes of characteristic g under serviceGuid0181. When the
    /// device, the service or the characteristic cannot be reached, it returns false with an empty
    /// array. The flag and bytes come straight from ReadCharacteristic.
    /// </summary>
    private async Task<(bool, byte[])> ReadStringFromBLE(string bleId, Guid g) {
      byte[] data = [];

      bool ret = false;
      BluetoothLEDevice? bluetoothLeDevice = null;
      GattDeviceService? service = null;

      this.Status = "Getting BluetoothLEDevice";

      // BT_Code: BluetoothLEDevice.FromIdAsync must be called from a UI thread because it may prompt for consent.
      bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(bleId);
      // The finally block disposes the service and device on every path out, including an
      // exception thrown by the characteristic lookup or the read.
      try {
      if (bluetoothLeDevice != null) {
          GattDeviceServicesResult result = null;
          try {
              this.Status = "Getting Services";

              result = await bluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
              PrintStatus(result.Status, "Getting Services");
              if (result.Status == GattCommunicationStatus.Success && result.Services.Count > 0) {
                  this.Status = "Got " + result.Services.Count.ToString() + " Services";
                  // Only the first service with the matching UUID is kept. If none matches,
                  // service stays null and the "Get Service Failed" branch runs.
                  foreach (GattDeviceService serv in result.Services) {
                      // Don't have more than 1 of our Special Service
                      Guid servGUID = serv.Uuid;
                      if (servGUID == serviceGuid0181) {
                          service = serv;
                          this.Status = "Got Our Service";
                          break;
                      }
                  }
              } else {
                  this.Status = "No Services Available";
              }
          } catch (Exception e) {
              e.ToString();
          }

          if (service != null) {
              this.Status = "Getting Characteristics For Type";

              var charResult = await service.GetCharacteristicsForUuidAsync(g, BluetoothCacheMode.Uncached);
              PrintStatus(charResult.Status, "Getting Characteristics For Type");
              if (charResult != null && charResult.Status == GattCommunicationStatus.Success &&
                              charResult.Characteristics.Count > 0) {
                  this.Status = "Reading Characteristic Value";

                  // When several characteristics share UUID g, only the first is read.
                  GattCharacteristic ch = charResult.Characteristics[0];
                  (ret, data) = await ReadCharacteristic(ch);

              } else {
                  this.Status = "!!! Get Characteristic Failed !!!";
              }
          } else {
              this.Status = "!!! Get Service Failed !!!";
          }
      }
      } finally {
          service?.Dispose();
          bluetoothLeDevice?.Dispose();
      }

      return (ret, data);
    }

    /// <summary>
    /// Returns float.MinValue when no reading was made, for example when the scale check, device,
    /// service or characteristics fail. It returns 0 after a zero that got an answer, and the
    /// weight in grams after a read. When both zero and read are true, the read result replaces the
    /// zero result.
    /// </summary>
    private async Task<float> WriteGetWeightBLE(string bleId, bool zero, bool read) {
      float mass = float.MinValue;

      // bleId is passed by ref, so CheckScale may replace the id used below. Returning here also
      // skips re-enabling MainTabControl at the end.
      if (!CheckScale(ref bleId, false)) {
        return mass;
      }

      BluetoothLEDevice? bluetoothLeDevice = null;
      GattDeviceService? service = null;
      service = null;

      this.Status = "Getting BluetoothLEDevice";

      // BT_Code: BluetoothLEDevice.FromIdAsync must be called from a UI thread because it may prompt for consent.
      bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(bleId);

      if (bluetoothLeDevice != null) {
          GattDeviceServicesResult result = null;

          try {
              this.Status = "Getting Services";

              result = await bluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
              PrintStatus(result.Status, "Getting Services");
              if (result.Status == GattCommunicationStatus.Success) {
                  if (result.Services.Count > 0) {
                      this.Status = "Got " + result.Services.Count.ToString() + " Services";
                      foreach (GattDeviceService serv in result.Services) {
                          // Don't have more than 1 of our Special Service
                          Guid servGUID = serv.Uuid;
                          if (servGUID == serviceGuid0181) {
                              this.Status = "Got Our Service";
                              service = serv;
                              break;
                          }
                      }
                  }
              }

              if (service != null) {
                  this.Status = "Getting Characteristics For Weight";

                  // Both the weight and the command characteristic must be found under the service
                  // before any command is written.
                  GattCharacteristicsResult charResult = await service.GetCharacteristicsForUuidAsync(readMassGuidFEED, BluetoothCacheMode.Uncached);
                  PrintStatus(charResult.Status, "Get Characteristics For Weight");
                  if (charResult != null && charResult.Status == GattCommunicationStatus.Success &&
                                  charResult.Characteristics.Count > 0) {
                      GattCharacteristic weight = charResult.Characteristics[0];

                      this.Status = "Getting Characteristics For Command";
                      charResult = await service.GetCharacteristicsForUuidAsync(writeCommandGuidDAEF);
                      PrintStatus(charResult.Status, "Get Characteristics For Command");
                      if (charResult != null && charResult.Status == GattCommunicationStatus.Success &&
                                  charResult.Characteristics.Count > 0) {
                          GattCharacteristic command = charResult.Characteristics[0];
                          if (zero) {
                              this.Status = "Zeroing Device";
                              // BitConverter.GetBytes on an int always gives four bytes, so
                              // command 0x04 goes out as a 4-byte value in the machine's byte
                              // order.
                              await WriteCharacteristic(command, BitConverter.GetBytes(0x04));
                            this.Status = "Waiting for Scale";
                            // The read after zeroing follows the 5000 passed to DelayMS, giving
                            // the scale time to finish before its answer is read back.
                            DelayMS(5000);
                            (bool ret, byte[] data) = await ReadCharacteristic(weight);

                            // 0x7FFFFFFF in the weight characteristic means the scale gave no
                            // answer, and mass keeps the no-reading mark. A good zero gives 0.
                            if (ret && BitConverter.ToUInt32(data) == 0x7FFFFFFF) {
                              this.Status = "!!! No Response from the Scale !!!";
                              System.Windows.MessageBox.Show("No Response from the Scale when 'Zeroing'", "Scale Error!");
                            } else if (ret) {
                              mass = 0.0f;
                            }
                          }

                          if (read) {
                              this.Status = "Writing CMD to Read Weight";
                              // Command 0x02 asks for a fresh weight, and the weight
                              // characteristic is read after the 250 passed to DelayMS.
                              await WriteCharacteristic(command, BitConverter.GetBytes(0x02));
                              DelayMS(250);

                              this.Status = "Reading Weight";
                              (bool ret, byte[] data) = await ReadCharacteristic(weight);
                              if (ret) {

                                  // The raw value is a signed 32-bit integer in thousandths of a
                                  // gram. For example, a raw 152340 becomes 152.34 after the
                                  // division and shows as "152.34 grams".
                                  mass = BitConverter.ToInt32(data, 0);
                                  // The no-answer mark 0x7FFFFFFF is tested on the unsigned value,
                                  // and mass is set to 0 so the displayed weight is 0 grams rather
                                  // than about 2147483.6.
                                  if (BitConverter.ToUInt32(data) == 0x7FFFFFFF) {
                                      mass = 0.0f;
                                      this.Status = "!!! No Response from the Scale !!!";
                                      System.Windows.MessageBox.Show("No Response from the Scale when Reading Weight", "Scale Error!");
                                  }

                                  // Division happens after the no-answer check, so a zeroed mass
                                  // stays 0.
                                  mass /= 1000.0f;

                                  ScaleTestValue = mass.ToString("0.###") + " grams";
                              } else {
                                  this.Status = "!!! No Response from EMMA !!!";
                                  System.Windows.MessageBox.Show("No response from The Link-S while reading mass.\r\n\r\nYou may be too far from the Link-S.", "BLE Error!");
                              }
                          }
                      } else {
                          this.Status = "!!! Get Characteristics For Command Failed !!!";
                      }
                  } else {
                      this.Status = "!!! Get Characteristics For Weight Failed !!!";
                  }

                  // The service is disposed only on this path. When a service was found, the
                  // device is disposed after the try block.
                  service.Dispose();
              } else {
                  this.Status = "!!! Get Service Failed !!!";
              }
          } catch (Exception ex) {
              ex.ToString();
              System.Windows.MessageBox.Show("Error Reading the Link-S!\r\n\r\n" + ex.ToString(), "Error Communicating to the Link-S!");
          }
      } else {
          this.Status = "Get Device Failed!";
      }

      bluetoothLeDevice?.Dispose();

      // Runs on every path except the early CheckScale return, including failures and exceptions.
      this.MainTabControl.IsEnabled = true;

      return mass;
    }


    }
}
