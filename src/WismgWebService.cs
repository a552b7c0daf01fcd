/*
 * Wraps the generated SOAP client for list queries, company ids and uploads. Each request joins a
 * payload, the user name, the password passed through cu.de, and a packet id with tabs, then sends
 * the result through cu.en. doWebServiceAsync passes I2LeakTest3 replies through
 * cu.decryptByteArray and cu.Uzip, and yields an empty array on any failure.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;


namespace DordeVan {
    class WismgWebService {
		public async Task<List<string>> GetProjectListAsync(string cmp) {
			// The project, type and customer lookups share packet id 271205 and differ only in the
			// first field sent.
			return await GetListAsync(cmp, 271205);
		}
		public async Task<List<string>> GetProjectTypeAsync(Int32 type) {

			return await GetListAsync(type.ToString(), 271205);
		}

		public async Task<List<string>> GetCustomerListAsync(string cmp) {
			return await GetListAsync(cmp, 271205);
		}

		public async Task<List<int>> GetCompanyIdsAsync() {
			byte[] ba = await doWebServiceAsync("", 271208);

			// parse each ID into an item
			List<int> ids = new List<int>();
			// Reads 4-byte integers in machine byte order; a trailing partial group is dropped, so
			// 10 bytes give two ids.
			for (int i = 0; i + 3 < ba.Length; i += 4) {
				int val = BitConverter.ToInt32(ba, i);
				ids.Add(val);
			}

			return ids;

		}

		public async Task<string> UploadByteArrayAsync(byte[] ba, int pktId, string password, string userName) {
			CompUncomp cu = new CompUncomp();
			ba = cu.en(ba);
			string pwd;
			pwd = cu.de(password);

			// Same field layout as doWebServiceAsync, but with the fixed first field RGS and
			// caller-supplied credentials.
			string s = cu.en(new string("RGS\t" + userName + "\t" + pwd + "\t" + pktId));

			// Use the generated LeakTestClient to call the web service
			LeakTestWsSoapClient wisClient =
				new LeakTestWsSoapClient(LeakTestWsSoapClient.EndpointConfiguration.LeakTestWsSoap);

			I2LeakTest2Response ba2 = await wisClient.I2LeakTest2Async(s, ba);

			return ba2.Body.I2LeakTest2Result;
		}

		public async Task<byte[]> GetMsiAsync(byte[] ba, int pktId, string password, string userName) {
			CompUncomp cu = new CompUncomp();
			ba = cu.en(ba);
			string pwd;
			pwd = cu.de(password);

			string s = cu.en(new string("RGS\t" + userName + "\t" + pwd + "\t" + pktId));

			// Use the generated LeakTestClient to call the web service
			LeakTestWsSoapClient wisClient =
				new LeakTestWsSoapClient(LeakTestWsSoapClient.EndpointConfiguration.LeakTestWsSoap);

			// Returns the raw result without the decryptByteArray and Uzip steps of
			// doWebServiceAsync.
			I2LeakTest3Response wisResponse = await wisClient.I2LeakTest3Async(s);

			return wisResponse.Body.I2LeakTest3Result;
		}

		private List<string> ConvertByte2List(byte[] bytes) {
			// Tabs become ", " and lines split on "\n"; a trailing newline adds an empty final
			// entry, and empty input gives one empty string.
			List<string> returnList = new List<string>(System.Text.Encoding.UTF8.GetString(bytes).Replace("\t", ", ").Split("\n"));
			return returnList;
		}


		private async Task<List<string>> GetListAsync(string cmp, uint id) {
			byte[] b = await doWebServiceAsync(cmp, id);
			return ConvertByte2List(b);
		}

		private async Task<byte[]> doWebServiceAsync(string s, uint pktId) {
			CompUncomp cu = new CompUncomp();
			string pwd = cu.de(DordeVan.Properties.Settings1.Default.Password);

			string content = cu.en(new string(s + "\t" + DordeVan.Properties.Settings1.Default.Username + "\t" + pwd + "\t" + pktId));

			// Use the generated LeakTestClient to call the web service
			LeakTestWsSoapClient testWsSoapClient =
				new LeakTestWsSoapClient(LeakTestWsSoapClient.EndpointConfiguration.LeakTestWsSoap);

			I2LeakTest3Response wisResponse = await testWsSoapClient.I2LeakTest3Async(content);

			// Stays empty when the response or its body is null, or when either step throws, since
			// the exception is swallowed.
			byte[] zipBytes = { };
			if (wisResponse != null) {
				if (wisResponse.Body != null) {
					try {
						zipBytes = cu.decryptByteArray(wisResponse.Body.I2LeakTest3Result);
						// should always get zip file
						zipBytes = cu.Uzip(zipBytes);
					} catch(Exception err) {
						err.ToString();
					}
				}
			}

			return zipBytes;
		}

	}
}
