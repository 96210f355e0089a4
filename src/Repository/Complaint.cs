/*
 * Stores a complaint through a stored procedure and mails the complainant an acknowledgement.
 * Insert opens the class-level connection, binds the form fields and takes the new complaint ID
 * the procedure returns; a nonzero ID triggers SendAckMail, which reads the saved row back on its
 * own connection, fills an HTML template with it and sends the message over SMTP using app
 * settings. A failure in either step propagates to the caller, and Insert closes its connection
 * whether or not it succeeds.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;

namespace NorneTro.Repository
{
    public class Complaint
    {
        SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Assigned by OpenConnection; Insert closes it in its finally block.
        /// </summary>
        SqlConnection con;
        /// <summary>
        /// Creates a new connection from the dbConnection connection string and opens it; the
        /// caller must close it.
        /// </summary>
        private void OpenConnection()
        {
            con = new SqlConnection(ConfigurationManager.ConnectionStrings["dbConnection"].ConnectionString);
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }
        }

        /// <summary>
        /// method to insert data in same table 
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        public bool Insert(Models.Complaint fileData)
        {
            // Returns true on each path that returns; a failure surfaces as an exception, not as
            // false.
            try
            {
                OpenConnection();
                // Parameters are bound by name, and the sizes cap string values, so a value longer
                // than its size is cut to that length when sent.
                cmd = new SqlCommand("SP_InsertIrdaComplaint", con);
                cmd.Parameters.Add("@Category", SqlDbType.VarChar, 20).Value = fileData.Category;
                cmd.Parameters.Add("@BrokersOfficeWhereComplaintReceive", SqlDbType.NVarChar, 500).Value = fileData.BrokersOfficeWhereComplaintReceive;
                // A null policy number must become DBNull.Value, because a parameter whose value
                // is null is treated as not supplied; an empty string is still sent as empty text.
                if (fileData.PolicyNo == null)
                {
                    cmd.Parameters.Add("@PolicyNo", SqlDbType.NVarChar, 20).Value = DBNull.Value;

                }
                else
                {
                    cmd.Parameters.Add("@PolicyNo", SqlDbType.NVarChar, 20).Value = fileData.PolicyNo;

                }

                if (fileData.ClaimNo == null)
                {
                    cmd.Parameters.Add("@ClaimNo", SqlDbType.NVarChar, 20).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("@ClaimNo", SqlDbType.NVarChar, 20).Value = fileData.ClaimNo;
                }

                cmd.Parameters.Add("@ComplaintantName", SqlDbType.NVarChar, 100).Value = fileData.ComplaintantName;
                cmd.Parameters.Add("@BriefSummaryOfComplaint ", SqlDbType.NVarChar, 500).Value = fileData.BriefSummaryOfComplaint;
                cmd.Parameters.Add("@EmailID", SqlDbType.NVarChar, 50).Value = fileData.EmailID;

                cmd.CommandType = CommandType.StoredProcedure;
                // The first column of the first row is taken as the new complaint ID; if the
                // procedure returns no rows, ExecuteScalar yields null, which converts to 0.
                Int64 resultID = Convert.ToInt64(cmd.ExecuteScalar());

                // A zero ID sends no mail, and Insert still returns true.
                if (resultID != 0)
                {
                    // A mail failure propagates out of Insert even though the row is already
                    // stored.
                    SendAckMail(resultID);                   
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and failure; the ?. covers a con that was never assigned.
                con?.Close();
            }

            return true;
        }

        /// <summary>
        /// Needs the lookup to return at least one row, as every placeholder reads Rows[0] and an
        /// empty table throws there.
        /// </summary>
        private void SendAckMail(Int64 ComplaintID)
        {
            SqlConnection conn = null;
            try
            {
                SqlCommand command = new SqlCommand();
                DataTable dt = new DataTable();
                conn = new SqlConnection(ConfigurationManager.ConnectionStrings["dbConnection"].ConnectionString);
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }

                command = new SqlCommand("SP_GetIRDACompalintDetailsByComplaintID", conn);
                command.Parameters.Add("@ComplaintID", SqlDbType.BigInt).Value = ComplaintID;
                command.CommandType = CommandType.StoredProcedure;
                SqlDataReader dr = command.ExecuteReader();
                // Loading into a DataTable lets the connection close before the file and SMTP
                // work.
                dt.Load(dr);
                dr.Close();
                command.Dispose();
                conn.Close();
              
                  #region New Mail

                // The ../ paths resolve relative to the current request's URL, so this needs a
                // live HttpContext.
                string FilePathForEmail = System.Web.HttpContext.Current.Server.MapPath("../Email Template/ComplaintEmailTemplate.html");

                string Signature = System.Web.HttpContext.Current.Server.MapPath("../Email Template/Signature1.html");

                StringBuilder body = new StringBuilder();
                body.Append(System.IO.File.ReadAllText(FilePathForEmail));


                // The ID and date go in raw, while the text fields are HTML-encoded before they
                // enter the HTML body; Replace swaps every occurrence of a placeholder.
                body.Replace("@ComplaintNo",dt.Rows[0]["ComplaintID"].ToString());
                // The format gives a two-digit day and month with a four-digit year; each /
                // becomes the current culture's date separator.
                body.Replace("@ComplaintDate", Convert.ToDateTime(dt.Rows[0]["ComplaintDate"]).ToString("dd/MM/yyyy"));
                body.Replace("@Name", HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["ComplaintantName"])));
                body.Replace("@ComplaintFor", HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["Category"])));
                // The policy number fills the @ReferenceNo slot; a database null becomes an empty
                // string through Convert.ToString.
                body.Replace("@ReferenceNo", HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["PolicyNo"])));
                body.Replace("@Description", HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["BriefSummaryOfComplaint"])));
                // The signature file's content is inserted unencoded, as HTML.
                body.Replace("@Signature", System.IO.File.ReadAllText(Signature));
                  #endregion

                  
               
                MailMessage Mail = new MailMessage();

                string strSMTPHost, strPortNo, strUserName, strPassword;
                // Each setting must exist, or ToString on the missing value throws
                // NullReferenceException.
                strSMTPHost = ConfigurationManager.AppSettings["strSMTPHost"].ToString();
                strPortNo = ConfigurationManager.AppSettings["strPortNo"].ToString();
                strUserName = ConfigurationManager.AppSettings["strUserName"].ToString();
                strPassword = ConfigurationManager.AppSettings["strPassword"].ToString();

                Mail.From = new MailAddress("donotreply@zensatec.example", "ZensaTec");
                // The recipient is the EmailID read back from the database, not the one on the
                // submitted object.
                Mail.To.Add(new System.Net.Mail.MailAddress(dt.Rows[0]["EmailID"].ToString()));
                Mail.IsBodyHtml = true;
                // The ID is appended with no separator, so complaint 42 gives a subject ending in
                // "Complaint42".
                Mail.Subject = "ZensaTec Complaint" + dt.Rows[0]["ComplaintID"].ToString();

                Mail.Body = body.ToString();

                SmtpClient smtpClient = new SmtpClient(strSMTPHost);
                // The port setting must parse as an integer, e.g. "587".
                smtpClient.Port = Convert.ToInt32(strPortNo);
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new System.Net.NetworkCredential(strUserName, strPassword);
                smtpClient.Send(Mail);
                Mail.Dispose();
                smtpClient.Dispose();
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs when the read fails before the explicit Close; a second Close on an already
                // closed connection has no effect.
                conn?.Close();
            }
        }
    }
}
