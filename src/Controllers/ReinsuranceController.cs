/*
 * Serves one page, returning the default view for its Index action.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace NorneTro.Controllers
{
    public class ReinsuranceController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
