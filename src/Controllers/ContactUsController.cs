/*
 * Serves the contact page and takes complaint submissions. SaveData checks the submitted captcha
 * against the session, then hands the complaint to the repository to be mailed.
 */
using System;
using System.Web;
using System.Web.Mvc;
using NorneTro.Models;

namespace NorneTro.Controllers
{
    public class ContactUsController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Method to send mail for briging attention
        /// </summary>
        /// <param name="fileData"></param>
        public void SaveData(Complaint fileData)
        {
            try
            {
                // If the captcha is wrong, a 400 error is raised before any mail is sent.
                if (!CaptchaController.IsCaptchaCode(Session, fileData.CaptchaCode))
                {
                    throw new HttpException(400, "The captcha code is wrong");
                }
                Repository.ContactUs contactUsRepos = new Repository.ContactUs();
                contactUsRepos.SendMail(fileData);
            }
            catch (Exception ex)
            {
                // Every exception, including the captcha error, goes back to the caller.
                throw ex;
            }
        }
    }
}
