/*
 * Sends two emails for one contact-form submission: SendMail fills EmailTemplate.html with the
 * HTML-encoded request and mails it from the visitor's address to the ContactEmailId setting, then
 * GenerateEmail sends the visitor a reply built from EmailReplayTemplate.html and the signature
 * file. Both read the SMTP host, port and credentials from app settings, and both resolve template
 * paths against the current request. The reply goes out only after the first message sends, and
 * any failure propagates to the caller.
 */
using NorneTro.Models;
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
    public class ContactUs
    {
        SqlCommand cmd = new SqlCommand();
        SqlConnection con;
        private void OpenConnection()
        {

            con = new SqlConnection(ConfigurationManager.ConnectionStrings["dbConnection"].ConnectionString);
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }
        }


        /// <summary>
        /// EmailID must be a valid address, since it becomes the sender; null, empty or malformed
        /// input makes MailAddress throw before anything is sent.
        /// </summary>
        public void SendMail(Models.Complaint fileData)
        {
            try
            {
                string FilePathForEmail = System.Web.HttpContext.Current.Server.MapPath("../Email Template/EmailTemplate.html");
                StringBuilder body = new StringBuilder();
                body.Append(System.IO.File.ReadAllText(FilePathForEmail));

                // ContactMe fills the heading here and also goes unencoded into the plain-text
                // subject.
                body.Replace("@Heading", HttpUtility.HtmlEncode(fileData.ContactMe));
                body.Replace("@Description", HttpUtility.HtmlEncode(fileData.Remark));
                // The contact details replace @Signature; a name X, email x@y and phone 123 give
                // "Name : X<br />Email : x@y<br />Mobile No. 123".
                body.Replace("@Signature", "Name : " + HttpUtility.HtmlEncode(fileData.FullName) + "<br />Email : " + HttpUtility.HtmlEncode(fileData.EmailID) + "<br />Mobile No. " + HttpUtility.HtmlEncode(fileData.PhoneNo));

                MailMessage Mail = new MailMessage();

                string strSMTPHost, strPortNo, strUserName, strPassword;
                strSMTPHost = ConfigurationManager.AppSettings["strSMTPHost"].ToString();
                strPortNo = ConfigurationManager.AppSettings["strPortNo"].ToString();
                strUserName = ConfigurationManager.AppSettings["strUserName"].ToString();
                strPassword = ConfigurationManager.AppSettings["strPassword"].ToString();

                // The visitor is the sender, so a reply from the mail client goes back to them.
                Mail.From = new MailAddress(fileData.EmailID);
                // The ContactEmailId setting must be present, or ToString throws.
                Mail.To.Add(new MailAddress(ConfigurationManager.AppSettings["ContactEmailId"].ToString()));
                Mail.IsBodyHtml = true;
                // ContactMe "Quote" and FullName "X" give the subject "Quote - X".
                Mail.Subject = fileData.ContactMe + " - " + fileData.FullName;
                Mail.Body = body.ToString();

                SmtpClient smtpClient = new SmtpClient(strSMTPHost);
                smtpClient.Port = Convert.ToInt32(strPortNo);
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new System.Net.NetworkCredential(strUserName, strPassword);
                smtpClient.Send(Mail);
                Mail.Dispose();
                smtpClient.Dispose();

                // Runs only after the first message has gone out, so if the reply fails the office
                // copy has already been sent.
                GenerateEmail(fileData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Geneate mail for customer for Follow Up
        /// </summary>
        /// <param name="fileData"></param>
        private void GenerateEmail(Models.Complaint fileData)
        {
            // Sends the visitor a reply from ContactEmailId that echoes their details,
            // HTML-encoded, into the reply template, followed by the shared signature.
            try
            {
                string FilePathForEmail = System.Web.HttpContext.Current.Server.MapPath("../Email Template/EmailReplayTemplate.html");
                StringBuilder body = new StringBuilder();
                body.Append(System.IO.File.ReadAllText(FilePathForEmail));

                body.Replace("@Name", HttpUtility.HtmlEncode(fileData.FullName));
                body.Replace("@Mobile", HttpUtility.HtmlEncode(fileData.PhoneNo));
                body.Replace("@Email", HttpUtility.HtmlEncode(fileData.EmailID));
                body.Replace("@Message", HttpUtility.HtmlEncode(fileData.Remark));
                // The signature file is read on each call and inserted as raw HTML.
                body.Replace("@Signature", System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("../Email Template/Signature1.html")));

                MailMessage Mail = new MailMessage();

                string strSMTPHost, strPortNo, strUserName, strPassword;
                strSMTPHost = ConfigurationManager.AppSettings["strSMTPHost"].ToString();
                strPortNo = ConfigurationManager.AppSettings["strPortNo"].ToString();
                strUserName = ConfigurationManager.AppSettings["strUserName"].ToString();
                strPassword = ConfigurationManager.AppSettings["strPassword"].ToString();

                Mail.From = new MailAddress(ConfigurationManager.AppSettings["ContactEmailId"].ToString());
                Mail.To.Add(new MailAddress(fileData.EmailID));
                Mail.IsBodyHtml = true;
                // Uses the same subject as the office copy, so both messages match.
                Mail.Subject = fileData.ContactMe + " - " + fileData.FullName;
                Mail.Body = body.ToString();

                SmtpClient smtpClient = new SmtpClient(strSMTPHost);
                // The port setting must parse as an integer, or Convert.ToInt32 throws before the
                // send.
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
        }


    }
}
