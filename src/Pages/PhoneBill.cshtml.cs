/*
 * Razor page model that lists stored top-up bills ten per page for signed-in users and deletes
 * them. OnGetAsync loads every bill untracked and records the full Count for TotalPages. It then
 * sorts by ExpirationDate and ID and keeps the CurrentPage slice. The POST handlers delete either
 * all expired bills or one bill by id, then redirect back here; unauthenticated requests go to
 * /Index.
 */
using KgAndPoint.Models;
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace KgAndPoint.Pages
{
    public class PhoneBillModel : PageModel
    {
        private readonly KgAndPointDBContext _context;

        /// <summary>
        /// SupportsGet lets the page number come from the query string on a GET; it starts at 1.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 10;

        public PhoneBillModel(KgAndPoint.Repository.KgAndPointDBContext context)
        {
            _context = context;
        }

        public IList<PhoneBill> phoneBillList { get; private set; }
        public int Count { get; set; }
        /// <summary>
        /// Rounds up: Count 23 with PageSize 10 is 2.3, so 3 pages; Count 0 gives 0 pages.
        /// </summary>
        public int TotalPages
        {
            get
            {
                return (int)Math.Ceiling(
                    decimal.Divide(Count, PageSize));
            }
        }

        public async Task<IActionResult> OnGetAsync()
        {
            if (User.Identity.IsAuthenticated)
            {
                phoneBillList = await _context.PhoneBills
                                              .AsNoTracking()
                                              .ToListAsync();

                // Count is taken before paging so TotalPages covers all bills, not just the
                // current slice.
                Count = phoneBillList.Count;
                // Example: CurrentPage 3 skips 20 and takes up to 10, giving bills 21 to 23 of 23.
                // ID breaks ties between equal dates, so pages do not overlap.
                phoneBillList = phoneBillList
                    .OrderBy(d => d.ExpirationDate).ThenBy(d => d.ID).Skip(
                    (CurrentPage - 1) * PageSize)
                    .Take(PageSize).ToList();

                return Page();
            }
            else
            {
                return RedirectToPage("/Index");
            }
        }

        public async Task<IActionResult> OnPostDeleteAllAsync()
        {
            if (!User.Identity.IsAuthenticated)
            {
                return RedirectToPage("/Index");
            }

            // Only bills whose ExpirationDate is earlier than the server's local current time are
            // selected.
            List<PhoneBill> phoneBillQuery = await _context.PhoneBills
                                                           .Where(w => w.ExpirationDate < DateTime.Now)
                                                           .AsNoTracking()
                                                           .ToListAsync();

            if (phoneBillQuery.Count > 0)
            {
                // RemoveRange attaches the untracked rows and marks them deleted, so SaveChanges
                // issues the deletes.
                _context.PhoneBills.RemoveRange(phoneBillQuery);
                _context.SaveChanges();
            }

            return RedirectToPage();
        }

        public async Task<IActionResult> OnPostDeleteAsync(int id)
        {
            if (!User.Identity.IsAuthenticated)
            {
                return RedirectToPage("/Index");
            }

            // FindAsync looks up by primary key; an unknown id deletes nothing and still
            // redirects.
            PhoneBill phoneBill = await _context.PhoneBills.FindAsync(id);

            if (phoneBill != null)
            {
                _context.PhoneBills.Remove(phoneBill);
                await _context.SaveChangesAsync();
            }

            return RedirectToPage();
        }
    }
}
