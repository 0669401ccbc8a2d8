using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace Tests
{
    // Runs against the sites and the SQL Server stand-in that run.sh starts; each test has client names of its own.
    public class SkylineTests
    {
        static readonly string Run = DateTime.Now.Ticks.ToString();

        // read before the first test: under Mono, AppSettings come back empty once the proxy's settings class has loaded
        internal static readonly NameValueCollection Settings;

        static SkylineTests()
        {
            Settings = new NameValueCollection(ConfigurationManager.AppSettings);
        }

        // Hotel_Data_Encrypted (ID: Distance, Price), cut by MaxNumInPartition = 3 into partitions of 1, 3, 3, 3 rows
        // from the largest values down: Distance D4 = {one of 1-4}, D3 = {the other three of 1-4}, D2 = {8, 9, 10}, D1 = {5, 6, 7};
        // Price P4 = {5}, P3 = {4, 6, 10}, P2 = {1, 2, 3}, P1 = {7, 8, 9}. QueryData asks for the combinations D4xP4 ... D1xP1:
        // - D4xP4 and D2xP2: SFSWithoutSort leaves out every index that is in one partition only, and answers none;
        // - D3xP4 is skipped on the client: the D4 point (52, <267) found before dominates its minimum corner (52, 267);
        // - 10 (45, 247), found in D2xP3, leaves the result when 6 (17, 207) is found in D1xP3; the Distance 52 rows
        //   likewise leave it when D2xP1 finds 8 (31, 107) and 9 (38, 87).
        // The skyline: 5 (10, 267), 6 (17, 207), 7 (24, 127), 8 (31, 107), 9 (38, 87).
        static readonly List<string> HotelSkyline = new List<string> { "5:10:267", "6:17:207", "7:24:127", "8:31:107", "9:38:87" };

        static IndexPage Upload(string clientName, string tableName)
        {
            return new IndexPage().Click("btnUpload", clientName, tableName).Click("btnGetAttributes", clientName, tableName);
        }

        // sql takes values as @p0, @p1, ...
        static DataTable Select(string connection, string sql, params object[] values)
        {
            SqlDataAdapter adapter = new SqlDataAdapter(sql, Settings[connection]);
            for (int i = 0; i < values.Length; i++)
                adapter.SelectCommand.Parameters.AddWithValue("@p" + i, values[i]);
            DataTable table = new DataTable();
            adapter.Fill(table);
            return table;
        }

        [Fact]
        public void IndexOpensWithPageLoadDefaults()
        {
            IndexPage page = new IndexPage();

            Assert.Equal("SampleClient", page.TextBox("txtClientName"));
            Assert.Equal("Hotel_Data", page.TextBox("txtTableName"));
        }

        [Fact]
        public void UploadThenGetAttributesListsTheSampleAttributes()
        {
            Assert.Equal(new List<string> { "Distance", "Price" }, Upload("attributes" + Run, "Hotel_Data").Attributes());
        }

        [Fact]
        public void QueryOverTwoCheckedAttributesShowsTheSkyline()
        {
            string clientName = "query" + Run;
            IndexPage page = Upload(clientName, "Hotel_Data");

            Assert.Equal(HotelSkyline, page.Click("btnQuery", clientName, "Hotel_Data", "Distance", "Price").GridRows());
        }

        [Fact]
        public void QueryWithNothingCheckedLeavesTheGridEmpty()
        {
            string clientName = "unchecked" + Run;
            IndexPage page = Upload(clientName, "Hotel_Data");

            Assert.Equal(2, page.Attributes().Count);
            Assert.Empty(page.Click("btnQuery", clientName, "Hotel_Data").GridRows());
        }

        [Fact]
        public void UploadOfAMissingTableOrEncryptedCopyUploadsNothing()
        {
            string clientName = "missing" + Run;
            string plainOnly = "Plain_" + Run;
            Select("ClientConnectionString", "CREATE TABLE " + plainOnly + " (ID INT PRIMARY KEY, Price INT NOT NULL)");
            Select("ClientConnectionString", "INSERT INTO " + plainOnly + " (ID, Price) VALUES (@p0, @p1)", 1, 35);

            Assert.Empty(Upload(clientName, "No_Such_Table").Attributes());
            // without its _Encrypted copy, the plain values must not go out in its place
            Assert.Empty(Upload(clientName, plainOnly).Attributes());
            Assert.Equal(0, Select("ServerConnectionString", "SELECT ID FROM TBL_CLIENT_PROPERTIES WHERE CLIENT_NAME=@p0", clientName).Rows.Count);
        }

        [Fact]
        public void BnlGivesTheSkylineOfTheQuery()
        {
            string clientName = "bnl" + Run;
            Upload(clientName, "Hotel_Data");

            // the propertiesDataSet of QueryData: one table of partitions per attribute
            DataSet properties = new DataSet();
            foreach (string attribute in new[] { "Distance", "Price" })
            {
                DataTable partitions = Select("ClientConnectionString", "SELECT ID, PROPERTY_NAME, MIN_VALUE, MAX_VALUE FROM TBL_PROPERTIES WHERE CLIENT_NAME=@p0 and PROPERTY_NAME=@p1", clientName, attribute);
                partitions.TableName = attribute;
                properties.Tables.Add(partitions);
            }

            DataTable result = new Client.Server.Data().BNL(clientName, properties).Tables[0];
            List<string> rows = new List<string>();
            foreach (DataRow row in result.Rows)
                rows.Add(row["index"] + ":" + row["Distance"] + ":" + row["Price"]);
            rows.Sort(StringComparer.Ordinal);

            Assert.Equal(HotelSkyline, rows);
        }

        [Fact]
        public void SfsWithoutSortTakesPropertiesNamedByName()
        {
            string clientName = "named" + Run;
            DataTable partition = new DataTable("Partition");
            partition.Columns.Add("ID", typeof(int));
            partition.Columns.Add("Distance", typeof(int));
            partition.Rows.Add(1, 52);
            partition.Rows.Add(2, 10);
            DataSet data = new DataSet();
            data.Tables.Add(partition);
            Client.Server.Data server = new Client.Server.Data();

            Assert.True(server.GetDataFromClient(clientName, data));
            DataRow row = Assert.Single(server.SFSWithoutSort(clientName, "Distance").Tables[0].Rows.Cast<DataRow>());
            Assert.Equal("2:10", row["index"] + ":" + row["Distance"]);
        }

        [Fact]
        public void UploadOfAnExactMultipleOfMaxNumInPartitionKeepsItsPartitions()
        {
            // Hostel_Data has 6 rows; the client's MaxNumInPartition is 3
            string clientName = "multiple" + Run;

            Assert.Equal(new List<string> { "Price" }, Upload(clientName, "Hostel_Data").Attributes());

            DataTable partitions = Select("ClientConnectionString", "SELECT ID FROM TBL_PROPERTIES WHERE CLIENT_NAME=@p0", clientName);
            int rows = 0;
            foreach (DataRow partition in partitions.Rows)
                rows += Select("ServerConnectionString", "SELECT DATA_INDEX FROM TBL_CLIENT_PROPERTIES, TBL_DATA WHERE CLIENT_NAME=@p0 and PROPERTY=@p1 and TBL_CLIENT_PROPERTIES.ID=CLIENT_PROPERTY_ID", clientName, partition["ID"].ToString()).Rows.Count;

            Assert.Equal(2, partitions.Rows.Count);
            Assert.Equal(6, rows);
        }
    }
}
