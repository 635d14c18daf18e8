/*
 * Razor page model that edits one stored top-up bill for signed-in users. OnGetAsync loads the
 * bill by id into the bound addPhoneBill and returns to /PhoneBill if it is gone. OnPostAsync
 * validates the posted copy and rejects the placeholder SIM type. It then copies the fields onto
 * the tracked row with the same ID and saves. Results are reported through statusMsg on the same
 * page.
 */
using KgAndPoint.Models;
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Linq;
using System.Threading.Tasks;

namespace KgAndPoint.Pages
{
    public class PhoneBillEditModel : PageModel
    {
        private readonly KgAndPointDBContext _context;

        public PhoneBillEditModel(KgAndPoint.Repository.KgAndPointDBContext context)
        {
            _context = context;
        }
        [BindProperty]
        public PhoneBill addPhoneBill { get; set; }
        public string statusMsg { get; set; }

        public async Task<IActionResult> OnGetAsync(int id)
        {
            if (User.Identity.IsAuthenticated)
            {
                addPhoneBill = await _context.PhoneBills.FindAsync(id);

                if (addPhoneBill == null)
                {
                    return RedirectToPage("/PhoneBill");
                }

                return Page();
            }
            else
            {
                return RedirectToPage("/Index");
            }
        }

        public async Task<IActionResult> OnPostAsync()
        {
            if (!User.Identity.IsAuthenticated)
            {
                return RedirectToPage("/Index");
            }

            PhoneBill checkPhoneBill = new PhoneBill();

            if (!ModelState.IsValid)
            {
                statusMsg = "Error";
                addPhoneBill = null;
                return Page();
            }
            else if (addPhoneBill == null)
            {
                statusMsg = "Error";
                addPhoneBill = null;
                return Page();
            }

            // The literal "Select Type" counts as no SIM type chosen, even though it passes the
            // Required check.
            if (addPhoneBill.Simtype == "Select Type")
            {
                statusMsg = "Please select sim card type";
                addPhoneBill = null;
                return Page();
            }

            // The row is loaded with tracking, so changing its properties below is enough for
            // SaveChanges to write an update.
            checkPhoneBill = _context.PhoneBills.FirstOrDefault(u => u.ID == addPhoneBill.ID);

            if (checkPhoneBill != null)
            {
                // Only these four fields are copied; the posted ID just selects which row changes.
                checkPhoneBill.Simtype = addPhoneBill.Simtype;
                checkPhoneBill.Amount = addPhoneBill.Amount;
                checkPhoneBill.PinCode = addPhoneBill.PinCode;
                checkPhoneBill.ExpirationDate = addPhoneBill.ExpirationDate;

                _context.SaveChanges();
                statusMsg = "Success";
            }
            else
            {
                // An ID with no row is reported, not inserted.
                statusMsg = "Top Up ID does not exist.";
            }

            return Page();
        }
    }
}
