/*
 * Handles Bluetooth LE discovery for the main window: each received advertisement is turned into a
 * device lookup, and devices whose name matches DeviceName are added to the selectable list with
 * their firmware version read. A shared processing flag lets only one advertisement be handled at
 * a time, and the handler clears it on each exit path it reaches. ReadCharacteristicRemoteAsync
 * later connects by the stored Id, reads the firmware-version and model characteristics over GATT,
 * and decodes the model text into flags and a memory list.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.Mail;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Storage.Streams;
using Windows.UI.Notifications;


namespace DordeVan
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
   public partial class MainWindow : Window
   {
      /// <summary>
      /// Advertisements that arrive while an earlier one is still being handled are dropped. The
      /// handler is async void, so processing must be reset before each return or no later
      /// advertisement would ever be handled.
      /// </summary>
      private async void OnReceived(BluetoothLEAdvertisementWatcher bw, BluetoothLEAdvertisementReceivedEventArgs args)
      {
         if (processing) return;
         processing = true;
         Stopping = true;
         ulong badd = args.BluetoothAddress;
         BluetoothLEDevice device;
         try
         {
            device = await BluetoothLEDevice.FromBluetoothAddressAsync(args.BluetoothAddress);
         }
         catch (Exception ex)
         {
            string s = ex.ToString();
            processing = false;
            return;
         }
         if (device != null)
         {
            try
            {
               // Only unpaired devices that expose DeviceInformation and an Id are considered.
               if (device != null && (device.DeviceInformation != null) && (device.DeviceInformation.Pairing.IsPaired == false) && (device.DeviceInformation.Id != null))
               {
                  string Id;
                  string diName;
                  string devName;
                  try
                  {
                     Id = device.DeviceInformation.Id;
                     diName = device.DeviceInformation.Name.Trim();
                     devName = device.Name.Trim();
                  }
                  catch (Exception ex)
                  {
                     // If a name cannot be read, the watcher is restarted in active scanning mode
                     // and the advertisement is skipped.
                     string msg = ex.ToString();
                     bw.ScanningMode = BluetoothLEScanningMode.Active;
                     bw.Start();
                     processing = false;
                     return;
                  }
                  // When both names are empty, the device is opened again by its Id to fetch names
                  // that the address lookup did not provide.
                  if (diName.Length == 0 && devName.Length == 0)
                  {
                     device = await BluetoothLEDevice.FromIdAsync(Id);
                     diName = device.DeviceInformation.Name.Trim();
                     devName = device.Name.Trim();
                  }
                  // The device's own name is preferred, and the DeviceInformation name is used
                  // when it is empty.
                  string devName2 = devName;
                  if (devName2.Length == 0) devName2 = diName;
                  // The candidate name is trimmed and lowercased before the prefix test against
                  // DeviceName.
                  if (devName2.Trim().ToLower().StartsWith(DeviceName))
                  {
                     // The last five hex digits of the address are appended to tell same-named
                     // devices apart; for example, address 0x1A7DDA7113 gives "1A7DDA7113", and
                     // the suffix becomes " (A7113)".
                     string adds = badd.ToString("X04");
                     adds = " (" + adds[^5..] + ")";
                     devName2 += adds;
                     // The name plus address suffix acts as the key, so a device seen again in
                     // later advertisements is not added twice.
                     if (!bleNames.Contains(devName2))
                     {
                        (bool ok, byte[] version) = await ReadStringFromBLE(Id, GuidFwVerBEEF);
                        // The firmware version is applied only when the read succeeded and
                        // returned more than three bytes.
                        if (ok && (version.Length > 3)) SetFirmWareVersion(version);

                        // The name and Id are added together for the same device, so
                        // ReadCharacteristicRemoteAsync can later be given the Id that goes with a
                        // chosen name.
                        bleNames.Add(devName2);
                        bleIds.Add(Id);
                        // The combo box is updated through the dispatcher because WPF controls may
                        // only be changed on the UI thread.
                        await Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                           ComboBoxAdd(devName2);
                        });
                     }
                  }
                  Id = null;
               }
            }
            catch (Exception ex)
            {
               string s = ex.ToString();
            }

            // The device object is disposed here because it was opened manually rather than in a
            // using block.
            if (device != null)
            {
               device.Dispose();
               GC.Collect();
            }
         }

         processing = false;
      }
      /// <summary>
      /// Opens the device by Id, discovers its services uncached so fresh values come from the
      /// device, and reads two known characteristics. Any exception is swallowed, and the tuple
      /// holds whatever was gathered up to that point.
      /// </summary>
      private async Task<(float version, string model, byte platform, List<string> memory, string deviceName)> ReadCharacteristicRemoteAsync(string bleId, Guid guid)
      {
         float fw_version = 0;
         string fw_model = null;
         byte model = 0;
         List<string> memory = null;
         string devicename = "";
         try
         {
            using var device = await BluetoothLEDevice.FromIdAsync(bleId);
            if (device != null)
            {
               var serviceResult = await device.GetGattServicesAsync(BluetoothCacheMode.Uncached);
               if (serviceResult.Status == GattCommunicationStatus.Success)
               {
                  GattCharacteristic gattCharacteristicFwVer=null;
                  GattCharacteristic gattCharacteristicPlatform = null;
                  foreach (var service in serviceResult.Services)
                  {
                     var characteristicsResult = await service.GetCharacteristicsAsync();
                     if (characteristicsResult.Status == GattCommunicationStatus.Success)
                     {
                        foreach (var characteristic in characteristicsResult.Characteristics)
                        {
                           // Every service is searched. If a UUID appears more than once, the last
                           // match is kept.
                           if (characteristic.Uuid == GuidFwVerBEEF) gattCharacteristicFwVer= characteristic;
                           if (characteristic.Uuid == GuidModelPlatform) gattCharacteristicPlatform = characteristic;
                        }
                     }
                  }
                  // Neither characteristic is read unless both were found.
                  if ((gattCharacteristicFwVer!=null) && (gattCharacteristicPlatform != null))
                  {
                     GattReadResult readResult = await gattCharacteristicFwVer.ReadValueAsync();
                     if (readResult.Status == GattCommunicationStatus.Success)
                     {
                        var reader = DataReader.FromBuffer(readResult.Value);
                        byte[] input = new byte[reader.UnconsumedBufferLength];
                        reader.ReadBytes(input);
                        SetFirmWareVersion(input);
                     }

                     GattReadResult readResultPlatform = await gattCharacteristicPlatform.ReadValueAsync();
                     if (readResultPlatform.Status == GattCommunicationStatus.Success)
                     {
                        var reader = DataReader.FromBuffer(readResultPlatform.Value);
                        byte[] input = new byte[reader.UnconsumedBufferLength];
                        reader.ReadBytes(input);
                        fw_model = Encoding.ASCII.GetString(input);
                        // The model string is decoded into bit flags by letter position. For
                        // example, "ESBa_P" gives 1|8|4|2|16 = 31.
                        if (fw_model.Length > 5)
                        {
                           if (fw_model[0] == 'E') model |= 1;
                           if (fw_model[1] == 'S') model |= 8;
                           if (fw_model[2] == 'B') model |= 4;
                           if (fw_model[3] == 'a' || fw_model[3] == 'a') model |= 2;
                           if (fw_model[5] == 'P') model |= 16;
                        }
                        // The text after the first eight characters is split on commas into the
                        // memory list, so "ESBa_P__512,1024" yields "512" and "1024".
                        string[] chunks = fw_model.Substring(8).Split(',');
                        memory = new List<string>();
                        foreach (string chunk in chunks)
                        {
                           memory.Add(chunk);
                        }
                     }

                  }
               }
               // The device name is returned whenever the device opened, even if the GATT reads
               // failed.
               devicename = device.DeviceInformation.Name;
            }
         }
         catch 
         {
         }
         return (fw_version, fw_model, model, memory,devicename);
      }
   }
}
