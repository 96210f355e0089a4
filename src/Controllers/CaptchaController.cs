using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace NorneTro.Controllers
{
    public class CaptchaController : Controller
    {
        static readonly Random random = new Random();

        /// <summary>
        /// Image of a new captcha code, kept in the session for the next form that is sent
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            lock (random)
            {
                string code = random.Next(100000, 1000000).ToString();
                Session["CaptchaCode"] = code;

                using (Bitmap bitmap = new Bitmap(160, 50))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (Font font = new Font(FontFamily.GenericSansSerif, 24, FontStyle.Bold))
                using (MemoryStream image = new MemoryStream())
                {
                    graphics.Clear(Color.White);
                    for (int i = 0; i < 6; i++)
                        graphics.DrawLine(Pens.Silver, random.Next(160), random.Next(50), random.Next(160), random.Next(50));
                    graphics.DrawString(code, font, Brushes.Black, 10, 8);
                    bitmap.Save(image, ImageFormat.Png);
                    return File(image.ToArray(), "image/png");
                }
            }
        }

        /// <summary>
        /// Whether the code sent is the captcha code of the session; a code is taken once, right or wrong
        /// </summary>
        /// <param name="session"></param>
        /// <param name="captchaCode"></param>
        /// <returns></returns>
        public static bool IsCaptchaCode(HttpSessionStateBase session, string captchaCode)
        {
            string code = session["CaptchaCode"] as string;
            session.Remove("CaptchaCode");
            return code != null && code == captchaCode;
        }
    }
}
