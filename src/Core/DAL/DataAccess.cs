/*
 * Stores the server CA config XML and users' uploaded certificates in one SQLite file under the
 * DataDirectory folder. Each call opens its own connection through Command, which also creates
 * both tables if they are missing, so a fresh folder works without setup. The config is kept as a
 * single row with ID 1. Certificate rows are keyed by device type and thumbprint, and reads return
 * the newest matching row by rowid.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

using VALRELIO.Services.ESignature.Core.Client;
using VALRELIO.Services.ESignature.Core.Utils;

namespace VALRELIO.Services.ESignature.Core.DAL
{
    /// <summary>
    /// App_Data下的SQLite数据库：服务端CA配置和用户上传的证书
    /// </summary>
    public static class DataAccess
    {
        private const string CertColumns = "CertDeviceType, CertHash, CertID, CertIssuer, CertContent, UserID, UserCode, UserName";

        /// <summary>
        /// Read from AppDomain data on each access, so changing it moves all later database and
        /// config-file access to the new folder.
        /// </summary>
        public static string DataDirectory
        {
            get { return (string)AppDomain.CurrentDomain.GetData("DataDirectory"); }
        }

        // 打开数据库(表不存在时建表)，按顺序绑定参数
        private static SqliteCommand Command(string sql, params object[] values)
        {
            // The database file lies in the DataDirectory folder; the caller owns the open
            // connection and must dispose it along with the command.
            SqliteConnection connection = new SqliteConnection("Data Source=|DataDirectory|ESignature.db");
            connection.Open();
            // CertHash uses COLLATE NOCASE, so thumbprints match and conflict regardless of letter
            // case.
            SqliteCommand command = new SqliteCommand("CREATE TABLE IF NOT EXISTS ServerConfig (ID INTEGER PRIMARY KEY, ConfigXml TEXT NOT NULL);"
                + "CREATE TABLE IF NOT EXISTS UserCert (CertDeviceType TEXT NOT NULL, CertHash TEXT NOT NULL COLLATE NOCASE, CertID TEXT,"
                + " CertIssuer TEXT, CertContent TEXT, UserID TEXT, UserCode TEXT, UserName TEXT, PRIMARY KEY (CertDeviceType, CertHash))", connection);
            command.ExecuteNonQuery();
            command.CommandText = sql;
            // Values bind to the ? placeholders in order, so a caller must repeat a value that
            // appears twice.
            foreach (object value in values)
            {
                command.Parameters.Add(new SqliteParameter { Value = value });
            }
            return command;
        }

        private static void Execute(string sql, params object[] values)
        {
            using (SqliteCommand command = Command(sql, values))
            using (command.Connection)
            {
                command.ExecuteNonQuery();
            }
        }

        public static void SaveServerConfigXmlContentToDB(string xml)
        {
            // Parsed only to reject malformed XML before anything is written.
            new ServerConfigXmlContent(xml);
            Execute("INSERT OR REPLACE INTO ServerConfig (ID, ConfigXml) VALUES (1, ?)", xml);
        }

        public static ServerConfigXmlContent GetServerConfigXmlContentFromDB()
        {
            using (SqliteCommand command = Command("SELECT ConfigXml FROM ServerConfig WHERE ID = 1"))
            using (command.Connection)
            {
                string xml = (string)command.ExecuteScalar();
                // When no config row is saved, the result is null rather than an exception.
                return xml == null ? null : new ServerConfigXmlContent(xml);
            }
        }

        public static List<CertChainAndCrl> ListAllIssuersCertChainAndCrl()
        {
            ServerConfigXmlContent config = GetServerConfigXmlContentFromDB();
            return config == null ? new List<CertChainAndCrl>() : config.CAs;
        }

        // 同一设备类型和微缩图的证书被替换
        public static void SaveCert(UserCertInfo cert)
        {
            // REPLACE deletes an earlier row with the same device type and thumbprint and inserts
            // this one in its place.
            Execute("INSERT OR REPLACE INTO UserCert (" + CertColumns + ") VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                cert.CertDeviceType, cert.CertHash, cert.CertID, cert.CertIssuer, cert.CertContent, cert.UserID, cert.UserCode, cert.UserName);
        }

        // 按设备类型(为null时不限)和微缩图查找证书
        public static UserCertInfo GetCert(string certDeviceType, string certHash)
        {
            // certDeviceType is bound twice; null matches every type, and if the thumbprint is
            // stored under several types the newest row wins.
            return QueryCert("(? IS NULL OR CertDeviceType = ?) AND CertHash = ?", certDeviceType, certDeviceType, certHash);
        }

        // 用户最后上传的证书
        public static UserCertInfo GetUserCert(string userID)
        {
            return QueryCert("UserID = ?", userID);
        }

        private static UserCertInfo QueryCert(string where, params object[] values)
        {
            // Sorts newest first and returns at most one row; with no match the result is null.
            using (SqliteCommand command = Command("SELECT " + CertColumns + " FROM UserCert WHERE " + where + " ORDER BY rowid DESC LIMIT 1", values))
            using (command.Connection)
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                {
                    return null;
                }
                // Columns are read by position in CertColumns order; a NULL column becomes null
                // through as.
                return new UserCertInfo
                {
                    CertDeviceType = reader[0] as string,
                    CertHash = reader[1] as string,
                    CertID = reader[2] as string,
                    CertIssuer = reader[3] as string,
                    CertContent = reader[4] as string,
                    UserID = reader[5] as string,
                    UserCode = reader[6] as string,
                    UserName = reader[7] as string
                };
            }
        }
    }
}
