/*
 * Stores per-client integer data series in SQL Server and computes skylines over them as ASMX web
 * methods. GetDataFromClient records one property name for a client and writes its (index, value)
 * rows. SFSWithoutSort and BNL later read those rows back per property, join them on the data
 * index into tuples of PropertyType with one entry per property, and pass the list to Skyline.
 * Skyline runs a block-nested-loop filter built on WhoDominates, where a smaller value is better,
 * and returns the surviving tuples as a DataSet. Each database access builds a new connection from
 * the ConnectionString app setting, and both query methods turn any exception into a null result.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;

namespace Server
{
    /// <summary>
    /// One coordinate of a tuple: newPropertyId is the dimension position that WhoDominates
    /// requires to match between tuples, index is the data index shared by every coordinate of one
    /// tuple, value is the compared number, and propertyName becomes the result column name in
    /// Skyline.
    /// </summary>
    struct PropertyType
    {
        public string propertyName;
        public int newPropertyId;
        public int index;
        public int value;
    }

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Data : System.Web.Services.WebService
    {
        /// <summary>
        /// Compares two tuples position by position, with smaller values better. It returns 1 if p1
        /// is no worse anywhere and better somewhere, 2 for the reverse, 0 if they are equal or
        /// each is better somewhere, and -1 if the lengths differ or a dimension id mismatch is
        /// reached. Example: (3,5) vs (4,5) gives 1; (3,6) vs (4,5) returns 0 at the second
        /// position, because both counters are then nonzero.
        /// </summary>
        private static int WhoDominates(ArrayList p1, ArrayList p2)
        {
            int dominatingCounter = 0;
            int dominatedCounter = 0;

            // cannot compare
            if (p1.Count != p2.Count) return -1;

            // for each property in the tuple
            for (int Pi = 0; Pi < p1.Count; Pi++)
            {                

                // cannot compare
                if (((PropertyType)p1[Pi]).newPropertyId != ((PropertyType)p2[Pi]).newPropertyId) return -1;

                // point 1 is better
                if (((PropertyType)p1[Pi]).value < ((PropertyType)p2[Pi]).value)
                {
                    dominatingCounter++;
                    // A tuple that is better in one dimension and worse in another is
                    // incomparable, so the scan stops at the first such conflict.
                    if (dominatedCounter > 0) return 0;
                }
                // point 2 is better
                else if (((PropertyType)p1[Pi]).value > ((PropertyType)p2[Pi]).value)
                {
                    dominatedCounter++;
                    if (dominatingCounter > 0) return 0;
                }                               
            }

            // point 1 dominates
            if (dominatingCounter > 0) return (1);

            // point 2 dominates
            if (dominatedCounter > 0) return (2);            

            // none dominates
            return (0);
        }

        /// <summary>
        /// Expects table 0 of dsFromClient to hold the data index in column 0 and the value in
        /// column 1, and stores the name of column 1 as the property name. Returns false without
        /// writing anything when table 0 has no rows, and true after every row is inserted. A
        /// failing insert throws out of the method, and the finally block still closes the
        /// connection.
        /// </summary>
        [WebMethod]
        public bool GetDataFromClient(string clientName, DataSet dsFromClient)
        {            
            SqlConnection myConnection = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);

            try
            {
                myConnection.Open();

                // insert only if there are data
                if (dsFromClient.Tables[0].Rows.Count > 0)
                {
                    // insert clientName with their "new" properties
                    DataSet dsInserted = new DataSet();
                    // A separate connection serves the adapter; Fill opens it for the insert and
                    // closes it again because it was closed beforehand.
                    SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);

                    // insert the new properties 
                    // return only id of the property (Output inserted.column -> return only ids)                    
                    SqlDataAdapter adapter = new SqlDataAdapter("INSERT INTO TBL_CLIENT_PROPERTIES (CLIENT_NAME, PROPERTY) OUTPUT INSERTED.ID VALUES (@CLIENT_NAME, @PROPERTY)", connection);
                    adapter.SelectCommand.Parameters.AddWithValue("@CLIENT_NAME", clientName ?? string.Empty);
                    adapter.SelectCommand.Parameters.AddWithValue("@PROPERTY", dsFromClient.Tables[0].Columns[1].ColumnName);
                    // The INSERT runs as the adapter's select command, so Fill captures the OUTPUT
                    // INSERTED.ID value as a one-row, one-column table.
                    adapter.Fill(dsInserted);

                    foreach (DataRow row in dsFromClient.Tables[0].Rows)
                    {
                        // insert the data for the new properties
                        SqlCommand myCommand = new SqlCommand("INSERT INTO TBL_DATA (CLIENT_PROPERTY_ID, DATA_INDEX, DATA_VALUE) VALUES (@CLIENT_PROPERTY_ID, @DATA_INDEX, @DATA_VALUE)", myConnection);
                        // Every data row references the single property row created above, so all
                        // rows of one call belong to one property.
                        myCommand.Parameters.AddWithValue("@CLIENT_PROPERTY_ID", dsInserted.Tables[0].Rows[0][0]);
                        myCommand.Parameters.AddWithValue("@DATA_INDEX", row[0]);
                        myCommand.Parameters.AddWithValue("@DATA_VALUE", row[1]);
                        myCommand.ExecuteNonQuery();
                    }
                   
                    return true;
                }

                return false;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// strProperties is a '-'-separated list of property names stored for clientName. Tuples
        /// are built only for indexes present in every listed property, and they reach Skyline
        /// ordered by descending sum of row positions across the property tables. Any exception
        /// returns null, including a repeated property name (duplicate table name), a repeated
        /// index within one property (primary key), or no tuples at all.
        /// </summary>
        [WebMethod]
        public DataSet SFSWithoutSort(string clientName, string strProperties)
        {
            try
            {

                // with the index
                DataSet dsOriginalData = new DataSet();
                // only the values
                DataSet dsData = new DataSet();

                // split the properties as string
                foreach (string property in strProperties.Split('-'))
                {
                    SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);

                    // The first pass reads only DATA_INDEX per property and keys each table on it,
                    // so later lookups can use Rows.Find and Rows.IndexOf to get a row position.
                    SqlDataAdapter adapter = new SqlDataAdapter("SELECT TBL_DATA.DATA_INDEX FROM TBL_CLIENT_PROPERTIES, TBL_DATA WHERE TBL_CLIENT_PROPERTIES.CLIENT_NAME=@CLIENTNAME and TBL_CLIENT_PROPERTIES.PROPERTY=@PROPERTY and TBL_CLIENT_PROPERTIES.ID=TBL_DATA.CLIENT_PROPERTY_ID", connection);
                    adapter.SelectCommand.Parameters.AddWithValue("@CLIENTNAME", clientName ?? string.Empty);
                    adapter.SelectCommand.Parameters.AddWithValue("@PROPERTY", property);
                    DataTable original = new DataTable();
                 
                    // retrieve the Data table for the property
                    connection.Open();
                    try
                    {
                        adapter.Fill(original);
                        original.TableName = property;
                        // index column is the primary key
                        DataColumn[] colOriginal = new DataColumn[1];
                        colOriginal[0] = original.Columns[0];
                        original.PrimaryKey = colOriginal;
                    }
                    finally
                    {
                        connection.Close();
                    }

                    dsOriginalData.Tables.Add(original);                   
                }
                
                // retrieve only data for Skyline
                foreach (string property in strProperties.Split('-'))
                {
                    SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
                    // The second pass uses the same filter but reads DATA_VALUE. A value is later
                    // matched to its index by row position: the row at the same position in this
                    // table as the index's row in dsOriginalData.
                    SqlDataAdapter adapter = new SqlDataAdapter("SELECT TBL_DATA.DATA_VALUE FROM TBL_CLIENT_PROPERTIES, TBL_DATA WHERE TBL_CLIENT_PROPERTIES.CLIENT_NAME=@CLIENTNAME and TBL_CLIENT_PROPERTIES.PROPERTY=@PROPERTY and TBL_CLIENT_PROPERTIES.ID=TBL_DATA.CLIENT_PROPERTY_ID", connection);
                    adapter.SelectCommand.Parameters.AddWithValue("@CLIENTNAME", clientName ?? string.Empty);
                    adapter.SelectCommand.Parameters.AddWithValue("@PROPERTY", property);
                    DataTable table = new DataTable();

                    // get the DataTable for "property"
                    connection.Open();
                    try
                    {
                        adapter.Fill(table);                    
                        table.TableName = property;
                    }
                    finally
                    {
                        connection.Close();
                    }

                    dsData.Tables.Add(table);
                }

                // positions[i] accumulates the 1-based row positions of indexes[i] over all
                // property tables, starting with its row in the first table.
                ArrayList positions = new ArrayList();
                ArrayList indexes = new ArrayList();                                
                
                // get first data to start 
                for (int indX = 0; indX < dsOriginalData.Tables[0].Rows.Count; indX++)
                {
                    // list of positions per property for index
                    indexes.Add(Convert.ToInt32(dsOriginalData.Tables[0].Rows[indX][0]));                    
                    // saved for sort the data                    
                    positions.Add(indX + 1);
                }

                // Drops indexes missing from any other table and adds pos+1 for each table where
                // the index is found. Example: an index on row 0 of table 0, row 2 of table 1 and
                // row 4 of table 2 totals 1+3+5 = 9.
                for (int indX = 0; indX < indexes.Count; indX++)
                {
                    for (int property = 1; property < dsOriginalData.Tables.Count; property++)
                    {
                        // search the index in the current
                        DataRow searchedRow = dsOriginalData.Tables[property].Rows.Find(Convert.ToInt32(indexes[indX]));
                        int pos = -1;
                        if (searchedRow != null)
                        {
                            // row position in the datatable
                            pos = dsOriginalData.Tables[property].Rows.IndexOf(searchedRow);
                        }

                        if (pos != -1)
                        {
                            positions[indX] = (Convert.ToInt32(positions[indX])) + (pos + 1);
                        }
                        else
                        {
                            // remove index and total position from the list
                            positions.RemoveAt(indX);
                            indexes.RemoveAt(indX);
                            // After the removal, indX-- lets the outer loop's increment revisit
                            // the same slot, which now holds the next index.
                            indX--;
                            break;
                        }
                    }

                    
                }
                               
                
                // order the list of positions
                ArrayList added = new ArrayList();
                for (int pos = 0; pos < positions.Count; pos++)
                {
                    added.Add(positions[pos]);                    
                }
                // added is an ascending sorted copy of the totals, so its last element is the
                // largest total still remaining.
                added.Sort();


                // sort the list of indexes                
                ArrayList result = new ArrayList();
                // indexesOriginal keeps the filtered indexes in first-table order, because the
                // loop below empties indexes.
                ArrayList indexesOriginal = new ArrayList();
                for (int ord = 0; ord < indexes.Count; ord++)
                {
                    indexesOriginal.Add(indexes[ord]);
                }


                // Takes totals from largest to smallest. IndexOf finds the first entry with that
                // total, so ties are taken in their current list order. The same position is
                // removed from indexes and positions, which keeps the two lists aligned.
                for (int ord = added.Count - 1; ord >= 0; ord--)
                {
                    // index with the largest total position
                    int indx = Convert.ToInt32((indexes[positions.IndexOf(added[added.Count - 1])]));
                    // remove it from the lists
                    indexes.RemoveAt(positions.IndexOf(added[added.Count - 1]));
                    positions.RemoveAt(positions.IndexOf(added[added.Count - 1]));
                    added.RemoveAt(added.Count - 1);                     

                    // build a list for with the data for each property
                    ArrayList prop = new ArrayList(dsData.Tables.Count);
                    
                    for (int prIndex = 0; prIndex < dsData.Tables.Count; prIndex++)
                    {
                        // create a new tuple
                        PropertyType propType = new PropertyType();

                        propType.index = indx;
                        // the property's position is the dimension
                        propType.newPropertyId = prIndex;
                        // save the property name
                        propType.propertyName = dsData.Tables[prIndex].TableName;
                        
                        // look for the data which refere to the index
                        DataRow searchedRow = dsOriginalData.Tables[prIndex].Rows.Find(indx);
                        // Every remaining index was found in all tables during filtering, so Find
                        // succeeds here and pos is a valid row position.
                        int pos = -1;
                        if (searchedRow != null)
                        {
                            pos = dsOriginalData.Tables[prIndex].Rows.IndexOf(searchedRow);
                        }

                        // Pairs the two query results by row order: the value is read from dsData
                        // at the index's row position in dsOriginalData.
                        propType.value = Convert.ToInt32(dsData.Tables[prIndex].Rows[pos][0]);
                        // data to entry
                        prop.Add(propType);
                    }
                    result.Add(prop);
                }
                                
                // Skyline receives the tuples in descending order of total position.
                return Skyline(result, indexesOriginal);

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// dsProperties holds one table per attribute, and each of its rows names a partition
        /// through its ID column. The rows of all partitions of an attribute are appended into one
        /// (DATA_INDEX, DATA_VALUE) table. The catch returns null for errors such as no tables, an
        /// attribute with no partitions (no column to key on), an index repeated across partitions,
        /// or no complete tuple.
        /// </summary>
        [WebMethod]
        public DataSet BNL(string clientName, DataSet dsProperties)
        {
            try
            {
                // index and value, one table per attribute, from all of its partitions
                DataSet dsData = new DataSet();

                foreach (DataTable partitions in dsProperties.Tables)
                {
                    DataTable table = new DataTable(partitions.TableName);

                    foreach (DataRow partition in partitions.Rows)
                    {
                        // Fill opens and closes this connection itself. Each call appends the
                        // partition's rows to table, whose columns come from the first Fill.
                        SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
                        SqlDataAdapter adapter = new SqlDataAdapter("SELECT TBL_DATA.DATA_INDEX, TBL_DATA.DATA_VALUE FROM TBL_CLIENT_PROPERTIES, TBL_DATA WHERE TBL_CLIENT_PROPERTIES.CLIENT_NAME=@CLIENTNAME and TBL_CLIENT_PROPERTIES.PROPERTY=@PROPERTY and TBL_CLIENT_PROPERTIES.ID=TBL_DATA.CLIENT_PROPERTY_ID", connection);
                        adapter.SelectCommand.Parameters.AddWithValue("@CLIENTNAME", clientName ?? string.Empty);
                        adapter.SelectCommand.Parameters.AddWithValue("@PROPERTY", partition["ID"].ToString());
                        adapter.Fill(table);
                    }

                    // index column is the primary key
                    DataColumn[] colIndex = new DataColumn[1];
                    colIndex[0] = table.Columns[0];
                    // The key is set only after every partition is loaded, so the Find calls below
                    // can look up an index across all of them.
                    table.PrimaryKey = colIndex;

                    dsData.Tables.Add(table);
                }

                // a tuple for each index with a value in every attribute, in the order read
                ArrayList result = new ArrayList();
                ArrayList indexes = new ArrayList();

                // Tuples follow table 0's row order. An index missing from any attribute breaks
                // the inner loop early and leaves prop short, so the count check skips that index.
                foreach (DataRow row in dsData.Tables[0].Rows)
                {
                    int indx = Convert.ToInt32(row[0]);
                    ArrayList prop = new ArrayList(dsData.Tables.Count);

                    for (int prIndex = 0; prIndex < dsData.Tables.Count; prIndex++)
                    {
                        DataRow searchedRow = dsData.Tables[prIndex].Rows.Find(indx);

                        if (searchedRow == null)
                            break;

                        PropertyType propType = new PropertyType();

                        propType.index = indx;
                        // the attribute is the dimension
                        propType.newPropertyId = prIndex;
                        propType.propertyName = dsData.Tables[prIndex].TableName;
                        // Column 1 holds DATA_VALUE, the number compared in the skyline.
                        propType.value = Convert.ToInt32(searchedRow[1]);
                        prop.Add(propType);
                    }

                    if (prop.Count == dsData.Tables.Count)
                    {
                        result.Add(prop);
                        indexes.Add(indx);
                    }
                }

                return Skyline(result, indexes);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// domIdx is a window of positions in arr holding the tuples not dominated by any tuple
        /// seen so far. Each new tuple is compared with the window from its end backwards: it
        /// evicts the window tuples it dominates and is discarded as soon as a window tuple
        /// dominates it. Equal or incomparable tuples (WhoDominates 0 or -1) stay side by side.
        /// Example: (1,5), (2,2), (3,3) leaves the window at positions 0 and 1, since (2,2)
        /// dominates (3,3).
        /// </summary>
        private DataSet Skyline(ArrayList arr, ArrayList indexes)
        {
            DataSet dsResult = new DataSet();
            ArrayList domIdx = new ArrayList();

            for (int objInx = 0; objInx < arr.Count; objInx++)
            {
                ArrayList obj = (ArrayList)arr[objInx];

                // BNL Contains:
                if (domIdx.Count == 0)
                {
                    // Only the first tuple meets an empty window, so 0 is its position. Later, a
                    // tuple that evicts every window entry is itself added, so the window never
                    // empties again.
                    domIdx.Add(0);
                }
                else
                {
                    bool objDomd = false;
                    for (int domSearch = domIdx.Count - 1; domSearch >= 0; domSearch--)
                    {
                        int res = WhoDominates(obj, (ArrayList)arr[(int)domIdx[domSearch]]);

                        if (res == 1)
                        {
                            domIdx.RemoveAt(domSearch);
                        }
                        else if (res == 2)
                        {
                            objDomd = true;
                            break;
                        }
                    }
                    if (!objDomd)
                    {
                        domIdx.Add(objInx);
                    }
                }
            }

            // result table: the index column plus one column per property
            DataTable dt = new DataTable();
            DataColumn colm1 = new DataColumn();
            colm1.ColumnName = "index";
            colm1.DataType = typeof(int);
            dt.Columns.Add(colm1);

            // insert only the value of the property
            for (int j = 0; j < ((ArrayList)arr[0]).Count; j++)
            {                
                // Column names come from the first tuple, so arr must be non-empty. With an empty
                // list arr[0] throws, and the calling web methods turn that into null.
                DataColumn col = new DataColumn();
                col.ColumnName = ((PropertyType)((ArrayList)arr[0])[j]).propertyName;
                col.DataType = typeof(int);
                dt.Columns.Add(col);
            }

            dsResult.Tables.Add(dt);
            
            // Emits one row per window entry, in window order. The index is assigned once per
            // coordinate, but all coordinates of a tuple share the same index.
            for (int domi = 0; domi < domIdx.Count; domi++)
            {
                DataRow dr = dsResult.Tables[0].NewRow();                                
                foreach (PropertyType propType in ((ArrayList)arr[(int)domIdx[domi]]))
                {
                    dr["index"] = propType.index;
                    // take the value
                    dr[propType.propertyName] = propType.value;                    
                }
                dsResult.Tables[0].Rows.Add(dr);
            }

            return dsResult;
        }
    } 
}
