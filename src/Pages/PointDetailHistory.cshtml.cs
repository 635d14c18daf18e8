/*
 * Razor page model that shows one phone number's point history to signed-in users, fifteen rows
 * per page. OnGetAsync loads all untracked history rows whose PhoneNumber equals the phoneNumber
 * argument. It stores their number in Count for TotalPages, then keeps the CurrentPage slice.
 * Visitors not signed in are redirected to /Index.
 */
using KgAndPoint.Models;
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace KgAndPoint.Pages
{
    public class PointDetailHistoryModel : PageModel
    {
        private readonly KgAndPointDBContext _context;

        [BindProperty(SupportsGet = true)]
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 15;

        public PointDetailHistoryModel(KgAndPointDBContext context)
        {
            _context = context;
        }

        public List<PointDetailHistory> pointDetailHistoryList { get; private set; }
        public int Count { get; set; }
        public int TotalPages
        {
            get
            {
                return (int)Math.Ceiling(
                    decimal.Divide(Count, PageSize));
            }
        }

        public async Task<IActionResult> OnGetAsync(string phoneNumber)
        {
            if (User.Identity.IsAuthenticated)
            {
                // An unmatched phoneNumber gives an empty list, Count 0 and TotalPages 0.
                pointDetailHistoryList = await _context.PointDetailHistories
                                                                    .Where(P => P.PhoneNumber == phoneNumber)
                                                                    .AsNoTracking()
                                                                    .ToListAsync();
                Count = pointDetailHistoryList.Count;
                // Example: CurrentPage 2 skips 15 and takes up to 15, so rows 16 to 30. All rows
                // share the phone number, so the stable sort keeps the order the query returned.
                pointDetailHistoryList = pointDetailHistoryList
                    .OrderBy(d => d.PhoneNumber).Skip(
                    (CurrentPage - 1) * PageSize)
                    .Take(PageSize).ToList();
                return Page();
            }
            else
            {
                return RedirectToPage("/Index");
            }
        }
    }
}
