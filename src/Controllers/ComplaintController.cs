/*
 * Accepts a submitted complaint, checks its captcha answer against the session, and passes it to
 * the complaint repository, which stores it and sends an acknowledgement mail; Index only renders
 * the form view.
 */
using NorneTro.Models;
using System;
using System.Web;
using System.Web.Mvc;

namespace NorneTro.Controllers
{
    public class ComplaintController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }


        public void SaveData(Complaint fileData)
        {
            try
            {
                // A wrong captcha ends the request with status 400 before anything reaches the
                // database.
                if (!CaptchaController.IsCaptchaCode(Session, fileData.CaptchaCode))
                {
                    throw new HttpException(400, "The captcha code is wrong");
                }
                Repository.Complaint complaintrepos = new Repository.Complaint();
                complaintrepos.Insert(fileData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
