/*
 * xUnit tests of RefRelationManage that give each test a fresh temporary workspace through
 * ApplicationVariable.workSpace and delete it in Dispose. Stored relations are expected in
 * PK1.data, and after a rewrite in PK1备份.data, under the workspace's LocalDwg\Design\P1\PK1
 * folder. Test parallelization is turned off because the tests write to the static
 * ApplicationVariable and HostApplication fields. One test starts the FileServer stub on a free
 * local port to answer ID lookups.
 */
using CadHost;
using CDCD_JasonSerielData;
using CDCS_JsonFileUtil;
using CDCS_Model;
using CDCS_Static;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class RefRelationManageTests : IDisposable
    {
        private const int REL = RefDrawData.REL_PROECT_PATH;
        private const int ABS = RefDrawData.ABS_PROECT_PATH;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own random folder under the
        /// temp path.
        /// </summary>
        private readonly string workSpace = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly RefRelationManage manage;

        public RefRelationManageTests()
        {
            Directory.CreateDirectory(workSpace);
            // Set before RefRelationManage is created or used, since package files are looked up
            // under this workspace.
            ApplicationVariable.workSpace = workSpace;
            manage = new RefRelationManage();
        }

        public void Dispose()
        {
            Directory.Delete(workSpace, true);
        }

        private string PackageFile(string name)
        {
            return Path.Combine(workSpace, CommonConstant.LOCAL_DWG_FOLD, CommonConstant.WORK_SPACE_AREA_DESIGN, "P1", "PK1", name);
        }

        private static List<RefMainDrawData> Entries(params RefMainDrawData[] entries)
        {
            return entries.ToList();
        }

        private static RefMainDrawData Entry(string id, string md5, params RefDrawData[] refs)
        {
            return new RefMainDrawData { dwgFileId = id, md5 = md5, refList = refs.ToList() };
        }

        private static RefDrawData Ref(string fileName, int pathType, string id = null)
        {
            return new RefDrawData { refFileName = fileName, pathType = pathType, refDwgFileId = id };
        }

        [Fact]
        public void InsertOrUpdateReplacesAddsAndKeepsWithBackup()
        {
            // After the second call, PK1备份.data is expected to hold the file exactly as it was
            // before that call. A is replaced in place, B is kept and C is appended.
            manage.insertOrUpdateRefRelation("P1", "PK1", Entries(Entry("A", "a1"), Entry("B", "b1")));
            string before = File.ReadAllText(PackageFile("PK1.data"));

            manage.insertOrUpdateRefRelation("P1", "PK1", Entries(Entry("A", "a2"), Entry("C", "c1")));

            Assert.Equal(before, File.ReadAllText(PackageFile("PK1备份.data")));
            DiskRefDrawData stored = JsonConvert.DeserializeObject<DiskRefDrawData>(File.ReadAllText(PackageFile("PK1.data")));
            Assert.Equal("PK1", stored.packageId);
            Assert.Equal(new[] { "A:a2", "B:b1", "C:c1" }, stored.mainList.Select(m => m.dwgFileId + ":" + m.md5));
        }

        [Fact]
        public void RewriteWithShorterJsonLeavesNoStaleBytes()
        {
            // A 500-character md5 is written first and then "a". The stored file must then parse
            // and hold only the short value.
            manage.insertOrUpdateRefRelation("P1", "PK1", Entries(Entry("A", new string('x', 500))));
            manage.insertOrUpdateRefRelation("P1", "PK1", Entries(Entry("A", "a")));

            DiskRefDrawData stored = JsonConvert.DeserializeObject<DiskRefDrawData>(File.ReadAllText(PackageFile("PK1.data")));
            Assert.Equal("a", stored.mainList.Single().md5);
        }

        [Fact]
        public void GetRefRelationKeepsAskedOrderAndSkipsEmptyAndUnknownIds()
        {
            // With nothing stored yet, the lookup is expected to return an empty list rather than
            // throw.
            Assert.Empty(manage.GetRefRelation("P1", "PK1", new List<string> { "A" }));
            manage.insertOrUpdateRefRelation("P1", "PK1", Entries(Entry("A", "a"), Entry("B", "b"), Entry("C", "c")));

            // Results follow the asked order (C before A), and empty, null and unknown IDs are
            // dropped.
            List<RefMainDrawData> found = manage.GetRefRelation("P1", "PK1", new List<string> { "C", "", null, "X", "A" });

            Assert.Equal(new[] { "C", "A" }, found.Select(m => m.dwgFileId));
        }

        [Fact]
        public void UpdateFileIdStatusMarksOnlyReferencesWithId()
        {
            // "F-2" gets true. The empty ID already flagged true is expected to stay true, so the
            // call only sets flags and never clears them. The null ID stays false.
            RefMainDrawData entry = Entry("A", "a", Ref("b.dwg", REL, "F-2"), Ref("c.dwg", REL, ""), Ref("d.dwg", REL));
            entry.refList[1].isGetFileId = true;

            RefRelationManage.UpdateFileIdStatus(entry);

            Assert.Equal(new[] { true, true, false }, entry.refList.Select(r => r.isGetFileId));
        }

        [Fact]
        public void SaveRefRelationRecordsTheOpenDrawing()
        {
            string drawing = Path.Combine(workSpace, "a.dwg");
            // The content "abc" makes the expected md5 the known digest checked below.
            File.WriteAllText(drawing, "abc");
            HostApplication.OpenDrawingXrefs = new List<HostXref>
            {
                new HostXref { PathName = @"..\lib\b.dwg", Status = "Resolved" },
                new HostXref { PathName = @"C:\std\frame.dwg", Status = "Unloaded", IsOverlay = true },
                new HostXref { PathName = "" }
            };

            RefMainDrawData saved = RefRelationManage.SaveRefRelation(drawing, "A", "P1", "PK1");

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", saved.md5);
            Assert.Equal("A", saved.dwgFileId);
            // A path starting with "..\" is expected to be relative and "C:\..." absolute. An
            // empty path has pathType 0, a null status and an empty file name.
            Assert.Equal(new[] { "b.dwg", "frame.dwg", "" }, saved.refList.Select(r => r.refFileName));
            Assert.Equal(new[] { REL, ABS, 0 }, saved.refList.Select(r => r.pathType));
            Assert.Equal(new[] { "Resolved", "Unloaded", null }, saved.refList.Select(r => r.refStatus));
            Assert.Equal(new[] { false, true, false }, saved.refList.Select(r => r.overlay));
            RefMainDrawData stored = manage.GetRefRelation("P1", "PK1", new List<string> { "A" }).Single();
            Assert.Equal(JsonConvert.SerializeObject(saved), JsonConvert.SerializeObject(stored));

            // A missing drawing gives null and stores nothing, so only A stays in the file.
            Assert.Null(RefRelationManage.SaveRefRelation(Path.Combine(workSpace, "missing.dwg"), "B", "P1", "PK1"));
            Assert.Equal(new[] { "A" }, JsonConvert.DeserializeObject<DiskRefDrawData>(File.ReadAllText(PackageFile("PK1.data"))).mainList.Select(m => m.dwgFileId));
        }

        [Fact]
        public void UpdateFileIDByFileNameFillsKnownProjectRelativeNamesAndSaves()
        {
            string data = Path.Combine(workSpace, "drawings.json");
            File.WriteAllText(data, "[{projectId:'P1',dwgFileId:'F-2',dwgFileName:'b.dwg'},{projectId:'P1',dwgFileId:'F-9',dwgFileName:'frame.dwg'},{projectId:'P2',dwgFileId:'F-3',dwgFileName:'c.dwg'}]");
            // Binding port 0 lets the OS pick a free port, which is read and released for the
            // server to bind next.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The trailing "/" is needed because HttpListener prefixes must end with a slash.
            ApplicationVariable.serverUrl = "http://localhost:" + port + "/";
            ApplicationVariable.tokenInfo = new TokenInfo { access_token = "token" };
            FileServer.FileServer server = new FileServer.FileServer(ApplicationVariable.serverUrl, data);
            server.Start();
            RefMainDrawData entry = Entry("A", "a", Ref("b.dwg", REL), Ref("c.dwg", REL), Ref("frame.dwg", ABS));
            // The finally block closes the listener even if the lookup throws.
            try
            {
                RefRelationManage.UpdateFileIDByFileName(Entries(entry), "P1", "PK1");
            }
            finally
            {
                server.Stop();
            }

            // Only b.dwg gets an ID. c.dwg belongs to P2, and frame.dwg is absolute, so it gets no
            // ID although the server knows it in P1.
            Assert.Equal(new[] { "F-2", null, null }, entry.refList.Select(r => r.refDwgFileId));
            Assert.Equal(new[] { true, false, false }, entry.refList.Select(r => r.isGetFileId));
            RefMainDrawData stored = manage.GetRefRelation("P1", "PK1", new List<string> { "A" }).Single();
            Assert.Equal("F-2", stored.refList[0].refDwgFileId);
        }

        [Fact]
        public void UpdateFileIDByFileNameAsksAndSavesNothingWhenNoRelativeReferenceLacksId()
        {
            // Two writes make a backup file exist, so the test can check that neither file
            // changes.
            manage.insertOrUpdateRefRelation("P1", "PK1", Entries(Entry("A", "a1")));
            manage.insertOrUpdateRefRelation("P1", "PK1", Entries(Entry("A", "a2")));
            string file = File.ReadAllText(PackageFile("PK1.data"));
            string backup = File.ReadAllText(PackageFile("PK1备份.data"));
            // 没有服务器：如果发出请求，会显示错误（无显示时抛出异常）
            ApplicationVariable.serverUrl = null;

            // The only relative reference already has an ID, so no request should be sent. Both
            // files are expected to stay unchanged even though md5 a3 differs from the stored a2.
            RefRelationManage.UpdateFileIDByFileName(Entries(Entry("A", "a3", Ref("b.dwg", REL, "F-2"), Ref("frame.dwg", ABS))), "P1", "PK1");

            Assert.Equal(file, File.ReadAllText(PackageFile("PK1.data")));
            Assert.Equal(backup, File.ReadAllText(PackageFile("PK1备份.data")));
        }
    }
}
