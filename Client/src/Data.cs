/*
 * Client side of a skyline workflow over a SQL Server table, where smaller values are better and
 * settings come from the ConnectionString and MaxNumInPartition app settings. Upload reads the
 * table's columns. For each column after the first, it fetches ID and value rows from the matching
 * "_Encrypted" table in ascending order, splits them into partitions recorded in TBL_PROPERTIES
 * under new IDs, and sends each partition to the Client.Server.Data web service. Query loads the
 * recorded partitions of the chosen properties and walks every combination of one partition per
 * property. It asks the service only about combinations whose corner of minimums no kept row
 * dominates. Replies are merged by the Skyline helpers, which keep only rows no other row beats.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Collections;

using System.Data.SqlClient;

namespace Client
{
    /// <summary>
    /// One partition picked for one property within a query combination; PreparePropertyData fills
    /// it from a TBL_PROPERTIES row.
    /// </summary>
    struct PropertyType
    {
        /// <summary>
        /// Becomes the name of this property's column in the query result table.
        /// </summary>
        public string propertyName;
        /// <summary>
        /// TBL_PROPERTIES ID of the partition; joined with dashes into the string passed to
        /// SFSWithoutSort.
        /// </summary>
        public int newPropertyId;
        /// <summary>
        /// Receives the same ID as newPropertyId.
        /// </summary>
        public int index;
        /// <summary>
        /// The partition's MIN_VALUE, used in the dominance check made before a server call.
        /// </summary>
        public int value;
    }

    /// <summary>
    /// Static helpers with no shared fields; every database call builds a fresh SqlConnection from
    /// the ConnectionString app setting.
    /// </summary>
    public class Data
    {
        #region -- SFS --
        
        /// <summary>
        /// Compares columns 1 to colNum-1, skipping column 0, with smaller as better: returns 1
        /// when p1 dominates p2 (never worse, better somewhere), 2 when p2 dominates p1, and 0 when
        /// they trade off or are equal. For p1 = (a, 3, 5) and p2 = (b, 4, 5) it returns 1; with p1
        /// = (a, 3, 6) it returns 0.
        /// </summary>
        private static int WhoDominates(DataRow p1, DataRow p2, int colNum)
        {
            int dominatingCounter = 0;
            int dominatedCounter = 0;        

            for (int i = 1; i < colNum; i++)            
            {                
                if (Convert.ToInt32(p1[i]) < Convert.ToInt32(p2[i]))
                {
                    dominatingCounter++;

                    // Once both directions have been seen the rows are incomparable, so the scan
                    // stops without looking further.
                    if (dominatedCounter > 0)
                        return 0;
                }
                else if (Convert.ToInt32(p1[i]) > Convert.ToInt32(p2[i]))
                {
                    dominatedCounter++;

                    if (dominatingCounter > 0)
                        return 0;
                }
            }

            if (dominatingCounter > 0)
            {
                return 1;
            }
            else if (dominatedCounter > 0)
            {
                return 2;
            }
            else
            {
                return 0;
            }            
        }

        /// <summary>
        /// True when any row of ds1 dominates dr, false for an empty ds1; the column count comes
        /// from ds1, so dr needs at least as many columns.
        /// </summary>
        private static bool Skyline(DataSet ds1, DataRow dr)
        {
            bool isDominated = false;

            for (int i = 0; i < ds1.Tables[0].Rows.Count; i++)
            {                
                if (WhoDominates(dr, ds1.Tables[0].Rows[i], ds1.Tables[0].Columns.Count) == 2)
                {                
                    isDominated = true;
                    break;
                }
            }

            return isDominated;
        }

        /// <summary>
        /// Merges every row of ds2 into the skyline held in ds1 and returns ds1 itself, changed in
        /// place. A candidate removes each ds1 row it dominates and is added only if no ds1 row
        /// dominates it; rows that tie on every compared column are both kept.
        /// </summary>
        private static DataSet Skyline(DataSet ds1, DataSet ds2)
        {
            bool isDominated;

            foreach (DataRow dr in ds2.Tables[0].Rows)
            {
                isDominated = false;

                for (int i = 0; i < ds1.Tables[0].Rows.Count; i++)
                {                    
                    int result = WhoDominates(dr, ds1.Tables[0].Rows[i], ds1.Tables[0].Columns.Count);
                    
                    //Dominated
                    if (result == 1)
                    {
                        // Removal shifts later rows down one place, so the index steps back to
                        // test the row that moved into slot i.
                        ds1.Tables[0].Rows.RemoveAt(i);
                        i--;                        
                    }
                    //Dominating
                    else if (result == 2)
                    {                        
                        isDominated = true;
                        break;
                    }
                }

                if (!isDominated)
                {
                    // Values are copied by position for ds1's column count, so ds2 rows must hold
                    // the same columns in the same order.
                    DataRow dr1 = ds1.Tables[0].NewRow();

                    for (int i = 0; i < ds1.Tables[0].Columns.Count; i++)
                    {
                        dr1[i] = dr[i];
                    }

                    ds1.Tables[0].Rows.Add(dr1);
                }
            }

            return ds1;
        }
        #endregion

        #region -- ReadDataFromSql --
        /// <summary>
        /// Brackets each dot-separated part and doubles any closing bracket inside it, so "dbo.a]b"
        /// becomes "[dbo].[a]]b]"; a null name is treated as empty.
        /// </summary>
        private static string QuoteName(string name)
        {
            string[] parts = (name ?? string.Empty).Split('.');

            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = "[" + parts[i].Replace("]", "]]") + "]";
            }

            return string.Join(".", parts);
        }

        /// <summary>
        /// Fetches at most one row so the caller can read the column list; Fill still creates the
        /// columns when the table is empty.
        /// </summary>
        private static DataSet ReadOneDataFromSql(string tableName)
        {
            SqlConnection baglanti = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
            SqlDataAdapter veri_Bagdastirici = new SqlDataAdapter("SELECT TOP 1 * FROM " + QuoteName(tableName), baglanti);
            DataSet ds = new DataSet();

            try
            {
                baglanti.Open();

                veri_Bagdastirici.Fill(ds);
            }
            finally
            {
                baglanti.Close();
            }

            return ds;
        }

        /// <summary>
        /// Returns the ID column and one named column; the table is renamed to tableName because
        /// EncryptData builds its source table name from that TableName.
        /// </summary>
        private static DataSet ReadDataFromSql(string tableName, string property)
        {
            SqlConnection baglanti = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
            SqlDataAdapter veri_Bagdastirici = new SqlDataAdapter("SELECT ID, " + QuoteName(property) + " FROM " + QuoteName(tableName), baglanti);
            DataSet ds = new DataSet();

            try
            {
                baglanti.Open();

                veri_Bagdastirici.Fill(ds);
                ds.Tables[0].TableName = tableName;
            }
            finally
            {
                baglanti.Close();
            }

            return ds;
        }
        #endregion

        #region -- EncryptData --
        /// <summary>
        /// Reads ID and the column named like ds's second column from the table named ds's
        /// TableName plus "_Encrypted", sorted ascending by that column; only those two names come
        /// from ds. Fill opens and closes the connection itself. MetaDataHiding relies on this
        /// order to treat each partition's first and last values as its bounds.
        /// </summary>
        private static DataSet EncryptData(DataSet ds)
        {
            DataSet encryptedDS = new DataSet();

            SqlConnection baglanti = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);

            SqlDataAdapter veri_Bagdastirici = new SqlDataAdapter("SELECT ID, " + QuoteName(ds.Tables[0].Columns[1].ColumnName) + " FROM " + QuoteName(ds.Tables[0].TableName + "_Encrypted") + " ORDER BY " + QuoteName(ds.Tables[0].Columns[1].ColumnName), baglanti);

            veri_Bagdastirici.Fill(encryptedDS);

            return encryptedDS;
        }

        /// <summary>
        /// Reads every row and column of the table named by ds's TableName; Fill manages the
        /// connection.
        /// </summary>
        private static DataSet DecryptData(DataSet ds)
        {
            DataSet decryptedDS = new DataSet();

            SqlConnection baglanti = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);

            SqlDataAdapter veri_Bagdastirici = new SqlDataAdapter("SELECT * FROM " + QuoteName(ds.Tables[0].TableName), baglanti);

            veri_Bagdastirici.Fill(decryptedDS);

            return decryptedDS;
        }
        #endregion

        /// <summary>
        /// Splits the sorted rows into partitions of at most MaxNumInPartition rows, working back
        /// from the last row. Each partition's bounds are recorded in TBL_PROPERTIES, and one table
        /// per partition is returned, named by its new ID.
        /// </summary>
        private static DataSet MetaDataHiding(string clientName, string tableName, DataSet encryptedData)
        {
            DataSet metaHidedData = new DataSet();

            try
            {
                int totalRecord = encryptedData.Tables[0].Rows.Count;
                // Partition count minus one: 25 rows with a limit of 10 give 24 / 10 = 2. With no
                // rows the result is 0 and the loop never runs; a limit of 0 throws here.
                int partitionCount = (encryptedData.Tables[0].Rows.Count - 1) / Convert.ToInt32(ConfigurationManager.AppSettings["MaxNumInPartition"]);

                while (totalRecord > 0)
                {
                    // Tables already built tell how many full partitions are still owed below this
                    // one. For 25 rows and limit 10 the passes take 5 rows (20 to 24), then 10 (10
                    // to 19), then 10 (0 to 9), so only the top partition can be short.
                    int countInPartition = totalRecord - (partitionCount - metaHidedData.Tables.Count) * Convert.ToInt32(ConfigurationManager.AppSettings["MaxNumInPartition"]);

                    DataSet partitionIdDS = new DataSet();

                    SqlConnection baglanti = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);

                    // OUTPUT INSERTED.ID returns the new row's ID as a result set, which Fill
                    // collects into partitionIdDS.
                    SqlDataAdapter veri_Bagdastirici = new SqlDataAdapter("INSERT INTO TBL_PROPERTIES (CLIENT_NAME,TABLE_NAME, PROPERTY_NAME, MIN_VALUE, MAX_VALUE) OUTPUT INSERTED.ID VALUES (@clientName, @tableName, @propertyName, @minValue, @maxValue)",
                        baglanti);
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@clientName", clientName ?? string.Empty);
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@tableName", tableName ?? string.Empty);
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@propertyName", encryptedData.Tables[0].Columns[1].ColumnName);
                    // First and last rows of this partition; under the ascending order they hold
                    // its smallest and largest values.
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@minValue", encryptedData.Tables[0].Rows[totalRecord - countInPartition][1]);
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@maxValue", encryptedData.Tables[0].Rows[totalRecord - 1][1]);

                    veri_Bagdastirici.Fill(partitionIdDS);

                    // Clone copies the columns without rows; rows are then copied value by value.
                    DataTable dt = encryptedData.Tables[0].Clone();

                    for (int i = (totalRecord - countInPartition); i < totalRecord; i++)
                    {
                        DataRow row = dt.NewRow();

                        for (int j = 0; j < encryptedData.Tables[0].Columns.Count; j++)
                        {
                            row[j] = encryptedData.Tables[0].Rows[i][j];
                        }

                        dt.Rows.Add(row);
                    }

                    // The generated ID replaces both the table name and the value column's name,
                    // so the partition sent out carries no property name; the catch block reads
                    // the ID back from TableName.
                    dt.TableName = partitionIdDS.Tables[0].Rows[0][0].ToString();
                    dt.Columns[1].ColumnName = partitionIdDS.Tables[0].Rows[0][0].ToString();
                    metaHidedData.Tables.Add(dt);

                    totalRecord = totalRecord - countInPartition;
                }
            }
            catch
            {
                // take back the partitions recorded so far; nothing goes out unpartitioned
                foreach (DataTable dt in metaHidedData.Tables)
                {
                    // Each partition already added deletes its row by the ID parsed from its table
                    // name; throw then passes the original exception on.
                    SqlConnection baglanti = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
                    SqlDataAdapter veri_Bagdastirici = new SqlDataAdapter("DELETE FROM TBL_PROPERTIES WHERE ID=@id", baglanti);
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@id", Convert.ToInt32(dt.TableName));
                    veri_Bagdastirici.Fill(new DataSet());
                }

                throw;
            }

            return metaHidedData;
        }

        /// <summary>
        /// True only when the service accepts every partition of every column after the first. The
        /// first rejection or any exception returns false at once, and TBL_PROPERTIES rows and
        /// partitions already sent for earlier columns are left as they are.
        /// </summary>
        public static bool UploadDataToServer(string clientName, string tableName)
        {            
            try
            {
                Client.Server.Data s = new Client.Server.Data();                
                DataSet ds = ReadOneDataFromSql(tableName);

                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    // The first column is skipped by name; every other column is read on its own
                    // together with ID.
                    if (dc.ColumnName != ds.Tables[0].Columns[0].ColumnName)
                    {
                        DataSet dsWithOnlyFirstAndCurrent = EncryptData(ReadDataFromSql(tableName, dc.ColumnName));
                                                                        
                        // Meta data hiding                        
                        DataSet dsMetaDataHided = MetaDataHiding(clientName, tableName, dsWithOnlyFirstAndCurrent);                        

                        foreach (DataTable dt in dsMetaDataHided.Tables)
                        {
                            DataSet partitionedDataSet = new DataSet();
                            // A DataTable can belong to only one DataSet, so a copy goes into the
                            // DataSet sent with the call.
                            partitionedDataSet.Tables.Add(dt.Copy());

                            if (!s.GetDataFromClient(clientName, partitionedDataSet))
                                return false;
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the distinct property names recorded for this client and table, sorted by name;
        /// returns null when the query fails.
        /// </summary>
        public static DataSet GetAttributes(string clientName, string tableName)
        {
            DataSet ds = new DataSet();

            try
            {
                SqlConnection baglanti = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
                SqlDataAdapter veri_Bagdastirici = new SqlDataAdapter("SELECT PROPERTY_NAME FROM TBL_PROPERTIES WHERE CLIENT_NAME=@clientName and TABLE_NAME=@tableName GROUP BY PROPERTY_NAME ORDER BY PROPERTY_NAME", baglanti);
                veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@clientName", clientName ?? string.Empty);
                veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@tableName", tableName ?? string.Empty);
                veri_Bagdastirici.Fill(ds);
            }
            catch
            {
                ds = null;
            }

            return ds;
        }

        /// <summary>
        /// Computes the skyline over the chosen properties from the service's partial answers. The
        /// result's first table has an int "index" column plus one int column per property. Any
        /// exception, including a property with no recorded partitions, gives null.
        /// </summary>
        public static DataSet QueryData(string clientName, string tableName, ArrayList arr)
        {
            DataSet mainDataSet = new DataSet();
            Client.Server.Data s = new Client.Server.Data();
            
            try
            {
                DataSet propertiesDataSet = new DataSet();

                foreach (object property in arr)
                {
                    SqlConnection baglanti = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
                    // Each property gets a table of its partitions (ID, name, min, max), named
                    // after the property and added in the order of arr.
                    SqlDataAdapter veri_Bagdastirici = new SqlDataAdapter("SELECT ID, PROPERTY_NAME, MIN_VALUE, MAX_VALUE FROM TBL_PROPERTIES WHERE CLIENT_NAME=@clientName and TABLE_NAME=@tableName and PROPERTY_NAME=@propertyName", baglanti);
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@clientName", clientName ?? string.Empty);
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@tableName", tableName ?? string.Empty);
                    veri_Bagdastirici.SelectCommand.Parameters.AddWithValue("@propertyName", property.ToString());
                    DataTable dt = new DataTable();
                    baglanti.Open();
                    try
                    {
                        veri_Bagdastirici.Fill(dt);
                        dt.TableName = property.ToString();
                    }
                    finally
                    {
                        baglanti.Close();
                    }
                    propertiesDataSet.Tables.Add(dt);
                }

                // One list per combination of one partition from each property.
                ArrayList propertyArray = PreparePropertyData(propertiesDataSet, arr.Count);

                for (int i = 0; i < propertyArray.Count; i++)
                {
                    string strProperties = "";
                    string strMinimumValue = "";                    
                    DataTable dt = new DataTable();
                    DataColumn dc = new DataColumn();

                    dc.ColumnName = "index";
                    dc.DataType = typeof(int);
                    dt.Columns.Add(dc);

                    // Builds the dash-joined partition IDs for the server and the matching
                    // minimums for the local check; IDs 7 and 12 with minimums 3 and 40 give
                    // "7-12" and "3-40".
                    for (int j = 0; j < ((ArrayList)propertyArray[i]).Count; j++)
                    {
                        if (strProperties != "")
                        {
                            strProperties = strProperties + "-" + ((PropertyType)((ArrayList)propertyArray[i])[j]).newPropertyId;
                            strMinimumValue = strMinimumValue + "-" + ((PropertyType)((ArrayList)propertyArray[i])[j]).value;
                        }
                        else
                        {
                            strProperties = ((PropertyType)((ArrayList)propertyArray[i])[j]).newPropertyId.ToString();
                            strMinimumValue = ((PropertyType)((ArrayList)propertyArray[i])[j]).value.ToString();
                        }

                        // Only the first combination defines the result columns; later
                        // combinations reuse that table and their own dt is dropped.
                        if (mainDataSet.Tables.Count == 0)
                        {
                            dc = new DataColumn();
                            dc.ColumnName = ((PropertyType)((ArrayList)propertyArray[i])[j]).propertyName;
                            dc.DataType = typeof(int);
                            dt.Columns.Add(dc);
                        }
                    }

                    if (mainDataSet.Tables.Count == 0)
                    {
                        mainDataSet.Tables.Add(dt);
                    }

                    bool shouldBeQueriedFromServer = true;

                    // Until a row is kept, every combination goes to the server. After that, a row
                    // of the combination's minimums is tested. Each partition value is at least
                    // its MIN_VALUE, so a kept row that dominates this corner dominates anything
                    // the combination holds.
                    if (mainDataSet.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = mainDataSet.Tables[0].NewRow();

                        string[] values = strMinimumValue.Split('-');
                        int colIndex = 1;
                        foreach (string s1 in values)
                        {
                            // Column 0 is "index", so the minimums fill columns from 1 on in
                            // property order.
                            row[colIndex] = Convert.ToInt32(s1);
                            colIndex++;
                        }                        

                        if (Skyline(mainDataSet, row))
                            shouldBeQueriedFromServer = false;
                    }

                    if (shouldBeQueriedFromServer)
                    {
                        // A null reply leaves the skyline unchanged; otherwise its rows are merged
                        // into mainDataSet.
                        DataSet tempDS = s.SFSWithoutSort(clientName, strProperties);

                        if (tempDS != null)
                            mainDataSet = Skyline(mainDataSet, tempDS);
                    }                                       
                }                              
            }
            catch (Exception)
            {
                mainDataSet = null;
            }

            return mainDataSet;
        }

        /// <summary>
        /// Builds the Cartesian product of partitions, one list of maxProperty entries per
        /// combination, with the first table changing slowest. For tables of 2 and 3 rows there are
        /// 6 lists: slot 0 gets A0,A0,A0,A1,A1,A1 and slot 1 gets B0,B1,B2,B0,B1,B2. maxProperty
        /// must equal the table count.
        /// </summary>
        private static ArrayList PreparePropertyData(DataSet ds, int maxProperty)
        {
            int nextNumber = 1;
            ArrayList arr = new ArrayList();
            
            PropertyType prtType;
            ArrayList arrChild;
            
            foreach (DataTable dt in ds.Tables)
            {
                // Product of the partition counts; a table with no rows makes it 0, and the
                // division below then throws.
                nextNumber = nextNumber * dt.Rows.Count;
            }

            for (int j = 0; j < nextNumber; j++)
            {
                arrChild = new ArrayList(maxProperty);

                for (int i = 0; i < maxProperty; i++)
                {
                    prtType = new PropertyType();
                    arrChild.Add(prtType);
                }

                arr.Add(arrChild);
            }

            int counter = 0;

            foreach (DataTable dt in ds.Tables)
            {
                // How many consecutive lists share each row of this table; the whole pattern
                // repeats arr.Count / nextNumber times.
                int frequency = nextNumber / dt.Rows.Count;
                int rowIndex = 0;

                for (int j = 0; j < (arr.Count / nextNumber); j++)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        for (int k = 0; k < frequency; k++)
                        {
                            prtType = new PropertyType();
                            prtType.newPropertyId = Convert.ToInt32(dt.Rows[i]["ID"]);
                            prtType.propertyName = dt.Rows[i]["PROPERTY_NAME"].ToString();
                            prtType.index = Convert.ToInt32(dt.Rows[i]["ID"]);
                            prtType.value = Convert.ToInt32(dt.Rows[i]["MIN_VALUE"]);
                            ((ArrayList)arr[rowIndex])[counter] = prtType;
                            rowIndex++;
                        }
                    }
                }
                // The next table subdivides each run of this one, which gives the odometer order.
                nextNumber = frequency;
                counter++;
            }
            return arr;
        }
    }
}
