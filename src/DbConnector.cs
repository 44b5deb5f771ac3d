/*
 * Runs MySQL table maintenance and turns the result rows into DatabaseAnswer objects. CheckTables
 * and RepairTables each send one fixed comma-separated list of tables to CheckTable or
 * RepairTable. Those two methods vet the list, build a CHECK TABLE or REPAIR TABLE statement, open
 * a fresh connection, and read every result row through ParseAnswer. Each call owns and disposes
 * its own connection, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MySqlConnector;

namespace DatabaseRepair
{
    public static class DbConnector
    {
        /// <summary>
        /// Allows only word characters, dots, commas and whitespace, with at most one semicolon and
        /// only at the very end. "settings.tbl_tax, log.events;" matches, while "a; b" fails on the
        /// inner semicolon. An empty string fails because + needs at least one character.
        /// </summary>
        private static readonly Regex TableListPattern = new Regex(@"^[\w\.,\s]+;?$");

        /// <summary>
        /// The whole list goes out as one statement, so the server answers with result rows for all
        /// listed tables in a single reader.
        /// </summary>
        public static async Task<List<DatabaseAnswer>> CheckTables()
        {
            return await CheckTable("settings.tbl_additions, settings.tbl_areas, settings.tbl_barcode_to_product, settings.tbl_barcodeformat, settings.tbl_barcodeformatfields, settings.tbl_categories, settings.tbl_config, settings.tbl_customer_notes, settings.tbl_customers, settings.tbl_customers_to_images, settings.tbl_discount, settings.tbl_happyhour, settings.tbl_level_details, settings.tbl_levels, settings.tbl_misc_products, settings.tbl_payment_types, settings.tbl_personal, settings.tbl_pic_in_pic_urls, settings.tbl_printers, settings.tbl_printers_in_categories, settings.tbl_product_chain, settings.tbl_product_to_picture, settings.tbl_product_variant, settings.tbl_products, settings.tbl_redirects, settings.tbl_supplements, settings.tbl_tax, " +
                                 "log.exceptionlog, log.events, " +
                                 "temp.kds_processed, temp.tbl_temp, " +
                                 "storage.ecrpayments, storage.tbl_cmdusers, storage.tbl_config, storage.tbl_eventlog, storage.tbl_metaz, storage.tbl_paymentproducts, storage.tbl_paymentreceipts, storage.tbl_returned_order_items, storage.tbl_zpayment;");
        }

        /// <summary>
        /// Takes a single table or a comma-separated list and returns the server's result rows in
        /// the order they are read. Null or a name that fails TableListPattern yields an empty list
        /// without opening a connection.
        /// </summary>
        public static async Task<List<DatabaseAnswer>> CheckTable(string tableName)
        {
            string query = "CHECK TABLE " + tableName;
            var answers = new List<DatabaseAnswer>();

            // The query text is built before this check but is only sent after the name has passed
            // it.
            if (tableName == null || !TableListPattern.IsMatch(tableName))
            {
                return answers;
            }

            using (var connection = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=dbclient;Pwd=<password>;"))
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }

                using (var command = new MySqlCommand(query, connection))
                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (reader == null)
                    {
                        return answers;
                    }

                    // A list of tables can produce several rows, and one table can produce more
                    // than one, so every row is collected rather than just the first.
                    while (await reader.ReadAsync())
                    {
                        var answer = ParseAnswer(reader);
                        if (answer != null)
                        {
                            answers.Add(answer);
                        }
                    }
                }
            }

            return answers;
        }


        /// <summary>
        /// Uses the same table list as CheckTables, so the repair covers exactly the tables that
        /// are checked.
        /// </summary>
        public static async Task<List<DatabaseAnswer>> RepairTables()
        {
            return await RepairTable("settings.tbl_additions, settings.tbl_areas, settings.tbl_barcode_to_product, settings.tbl_barcodeformat, settings.tbl_barcodeformatfields, settings.tbl_categories, settings.tbl_config, settings.tbl_customer_notes, settings.tbl_customers, settings.tbl_customers_to_images, settings.tbl_discount, settings.tbl_happyhour, settings.tbl_level_details, settings.tbl_levels, settings.tbl_misc_products, settings.tbl_payment_types, settings.tbl_personal, settings.tbl_pic_in_pic_urls, settings.tbl_printers, settings.tbl_printers_in_categories, settings.tbl_product_chain, settings.tbl_product_to_picture, settings.tbl_product_variant, settings.tbl_products, settings.tbl_redirects, settings.tbl_supplements, settings.tbl_tax, " +
                                        "log.exceptionlog, log.events, " +
                                        "temp.kds_processed, temp.tbl_temp, " +
                                        "storage.ecrpayments, storage.tbl_cmdusers, storage.tbl_config, storage.tbl_eventlog, storage.tbl_metaz, storage.tbl_paymentproducts, storage.tbl_paymentreceipts, storage.tbl_returned_order_items, storage.tbl_zpayment;");
        }

        /// <summary>
        /// Follows the same steps as CheckTable and returns nothing when given null or a name that
        /// does not match the pattern. The only difference is that it sends REPAIR TABLE.
        /// </summary>
        public static async Task<List<DatabaseAnswer>> RepairTable(string tableName)
        {
            string query = "REPAIR TABLE " + tableName;
            var answers = new List<DatabaseAnswer>();

            if (tableName == null || !TableListPattern.IsMatch(tableName))
            {
                return answers;
            }

            using (var connection = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=dbclient;Pwd=<password>;"))
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }

                using (var command = new MySqlCommand(query, connection))
                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (reader == null)
                    {
                        return answers;
                    }

                    while (await reader.ReadAsync())
                    {
                        var answer = ParseAnswer(reader);
                        if (answer != null)
                        {
                            answers.Add(answer);
                        }
                    }
                }
            }

            return answers;

        }


        /// <summary>
        /// Looks up the four standard columns of a CHECK or REPAIR TABLE result by name rather than
        /// by position, so column order does not matter. A result set without one of these columns
        /// makes GetOrdinal throw.
        /// </summary>
        public static DatabaseAnswer ParseAnswer(DbDataReader reader)
        {
            return new DatabaseAnswer
            {
                Table = reader.GetString(reader.GetOrdinal("Table")),
                Operation = reader.GetString(reader.GetOrdinal("Op")),
                MessageType = reader.GetString(reader.GetOrdinal("Msg_type")),
                Message = reader.GetString(reader.GetOrdinal("Msg_text"))
            };
        }

        
        public static MySqlCommand RawQueryCommand(string query, MySqlConnection connection, string[] parameters = null)
        {
            var command = new MySqlCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = query;

            if (parameters != null && parameters.Length > 0)
            {
                foreach (string parameter in parameters)
                {
                    command.Parameters.AddWithValue("", parameter);
                }
            }

            command.Connection = connection;
            
            return command;
        }



        
    }
}
