/*
 * Builds a QR code bitmap for the given text, with the icon named by type drawn into it. It saves
 * the image under Upload/QRImages using co as the file name and passes the image URL and
 * competition name to the view.
 */
using JaltaNex.Common;
using ThoughtWorks.QRCode.Codec;
using System;
using System.IO;
using System.Web.Mvc;
using System.Drawing;
using System.Drawing.Imaging;

namespace JaltaNex.Web.Controllers.Admin.System
{
    public class QrCodeController : Controller
    {
        public ActionResult Index(string qrcode, string co, string type, string competName)
        {
            // Both qrcode and co are required, and if either is empty the view is shown with no
            // url set.
            if (!(string.IsNullOrEmpty(qrcode) || string.IsNullOrEmpty(co)))
            {
                string Images = Path.GetFullPath(Server.MapPath("~") + "Upload/QRImages/");
                string filepath = Path.GetFullPath(Path.Combine(Images, co + ".jpg"));
                // A co such as "../x" that resolves outside the QRImages folder is rejected with
                // status 400 before anything is generated or written.
                if (!filepath.StartsWith(Images, StringComparison.OrdinalIgnoreCase))
                {
                    return new HttpStatusCodeResult(400);
                }

                // type selects the .ico file under /Content/Ico that is drawn into the code.
                string path = Server.MapPath("/Content/Ico/" + type + ".ico");
                Bitmap btImage = QrCodeOp.CreateQrCodeWithLogo(qrcode, QRCodeEncoder.ENCODE_MODE.BYTE, QRCodeEncoder.ERROR_CORRECTION.M, 6, 4, 470, 10, path);
                MemoryStream stream = new MemoryStream();
                btImage.Save(stream, ImageFormat.Gif);

                if (!Directory.Exists(Images))
                {
                    Directory.CreateDirectory(Images); //创建目录
                }

                // The folder is created first if needed, and the image is then saved as co +
                // ".jpg". Its URL is built from the same name, so the view links to this file.
                btImage.Save(filepath);
                btImage.Dispose();
                string url = "/Upload/QRImages/" + co + ".jpg";
                ViewBag.url = url;
                ViewBag.competName = competName;
            }
            return View();
        }
    }
}
