/*
 * On a GET, removes the cookie-scheme sign-in and redirects to /Index. If sign-out throws, the
 * exception is rethrown and no redirect happens.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.Threading.Tasks;

namespace KgAndPoint.Pages
{
    public class LogOutModel : PageModel
    {
        public async Task<IActionResult> OnGetAsync()
        {
            try
            {
                await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            }
            catch(Exception e)
            {
                throw e;
            }

            return RedirectToPage("/Index");
        }
    }
}
