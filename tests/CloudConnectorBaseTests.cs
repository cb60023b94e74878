/*
 * Tests two helpers against real endpoints. LicenceHelper.Update is checked against a local HTTP
 * listener that plays the licence server. DirectoryLogger.Log is checked against the file it
 * writes under the common application data folder.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CloudConnectorBase.Helpers;
using CloudConnectorBase.Logger;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CloudConnectorBaseTests
    {
        [Fact]
        public async Task LicenceHelper_SendsToConfiguredServerAndHandsBackRefusal()
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:5081/");
                listener.Start();
                JObject received = null;
                string path = null;
                // The listener starts before Update is called, so the request has a taker. It runs
                // on a pool thread, reads one request, keeps its path and JSON body, and answers
                // 403 with a message.
                var server = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    path = context.Request.Url.AbsolutePath;
                    using (var reader = new StreamReader(context.Request.InputStream))
                        received = JObject.Parse(reader.ReadToEnd());
                    // The licence server is not to be had here: this one always refuses.
                    var body = System.Text.Encoding.UTF8.GetBytes("{\"message\":\"Licence key is not valid\"}");
                    context.Response.StatusCode = 403;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                var response = LicenceHelper.Update("a@b.se", "KEY1", LicenceHelper.ActionType.Release);
                // Awaiting after Update returns makes sure path and received are set before they
                // are checked.
                await server;

                Assert.Equal("/licence", path);
                Assert.Equal("a@b.se", (string)received["email"]);
                Assert.Equal("KEY1", (string)received["key"]);
                // The action goes out as the name of the enum member.
                Assert.Equal("Release", (string)received["action"]);
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                // The refusal comes back as a response with a status code, not as an exception.
                // The body's message is parsed into Data, and data stays null.
                Assert.Equal("Licence key is not valid", response.Data.message);
                Assert.Null(response.Data.data);
            }
        }

        [Fact]
        public void DirectoryLogger_WritesIntoLogFolder()
        {
            var title = "Title " + Guid.NewGuid();
            DirectoryLogger.Log(title, "the message");
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DaltaFen", "log");
            // Log files are per day and named yyyy-MM-dd.log; the guid in the title keeps this
            // check from matching an earlier run.
            var text = File.ReadAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains(title + Environment.NewLine + "the message", text);
        }
    }
}
