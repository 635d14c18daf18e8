/*
 * Razor page model for administrator sign-in against the database. A GET sends an already
 * authenticated visitor to /UserInfo. A login POST hashes the submitted password, checks that the
 * admin Id exists and is not soft-deleted, then looks for an AdminLogins row with that Id and
 * hash. On a match, SignInUser issues a cookie whose Name claim is the admin Id and redirects to
 * /UserInfo. A failed lookup or an exception shows the page again with statusMsg "Error".
 */
using KgAndPoint.Models;
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Helpers;

namespace KgAndPoint.Pages
{
    public class IndexModel : PageModel
    {
        private readonly KgAndPointDBContext _context;

        public IndexModel(KgAndPointDBContext context)
        {
            _context = context;
        }

        [BindProperty]
        public AdminLogin adminLogin { get; set; }

        public string statusMsg { get; set; }

        /// <summary>
        /// An exception while checking the identity is only written to the console, and the login
        /// page still renders.
        /// </summary>
        public IActionResult OnGetAsync()
        {
            try
            {
                if (User.Identity.IsAuthenticated)
                {
                    return RedirectToPage("/UserInfo");
                }
            }
            catch (Exception e)
            {
                Console.Write(e);
            }

            return Page();
        }

        public async Task<IActionResult> OnPostLogInAsync()
        {
            // A null password becomes an empty string before hashing. The SHA-256 result is
            // compared with AdminLogins.Password, so stored passwords must be in the same hashed
            // form.
            string passwrd = Crypto.Hash(adminLogin.Password ?? "", "sha256");
            AdminInfo adminInfo = new AdminInfo();

            try
            {
                // When validation fails, nothing is queried and the page renders with statusMsg
                // left unset.
                if (ModelState.IsValid)
                {
                    // Rows marked IsDelete "Yes" are skipped, so a soft-deleted admin fails here
                    // before the password is checked.
                    adminInfo = _context.AdminInfos.Where(w => w.Id == adminLogin.Id &&
                                                                w.IsDelete != "Yes").FirstOrDefault();

                    if (adminInfo == null)
                    {
                        statusMsg = "Error";
                        return Page();
                    }
                    var login = _context.AdminLogins.Where(w => w.Id == adminLogin.Id && w.Password == passwrd)
                                                    .FirstOrDefault();
                    if (login != null)
                    {
                        // With isPersistent false, the cookie lasts only for the browser session.
                        await SignInUser(login.Id.ToString(), isPersistent: false);
                        return RedirectToPage("/UserInfo");
                    }
                    else
                    {
                        statusMsg = "Error";
                    }
                }
            }
            catch (Exception e)
            {
                Console.Write(e);
                statusMsg = "Error";
            }
            return Page();
        }

        /// <summary>
        /// Builds a principal with one Name claim under the cookie scheme and signs it in.
        /// Exceptions are rethrown to the login handler, whose catch reports "Error".
        /// </summary>
        private async Task SignInUser(string username, bool isPersistent)
        {
            List<Claim> claims = new List<Claim>();
            try
            {
                claims.Add(new Claim(ClaimTypes.Name, username));
                ClaimsIdentity claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
                ClaimsPrincipal principal = new ClaimsPrincipal(claimsIdentity);
                var authProperties = new AuthenticationProperties
                {
                    IsPersistent = isPersistent
                };

                await HttpContext.SignInAsync(
                    CookieAuthenticationDefaults.AuthenticationScheme,
                    principal,
                    authProperties);
            }
            catch(Exception e)
            {
                throw e;
            }
        }
    }
}
