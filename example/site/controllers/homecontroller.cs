/*
 * An MVC controller whose three actions return the default view, the "About" view and the "_row"
 * partial view.
 */
using System.Web.Mvc;

namespace Site.Controllers {
	public class HomeController : Controller {
		public ActionResult Index() {
			return View();
		}
		public ActionResult About() {
			return View("About");
		}
		public ActionResult Row() {
			return PartialView("_row");
		}
	}
}
