/*
 * Razor page model that lists every registered user with their point total, fifteen per page, for
 * signed-in users. OnGetAsync loads all UserInfo and TotalPoint rows untracked and projects users
 * into UserInfoDetail with zero points. It then fills TotalPoints from the row with the same phone
 * number. The merged list is counted for TotalPages, sorted, and cut to the CurrentPage slice;
 * visitors not signed in go to /Index.
 */
using KgAndPoint.Models;
using KgAndPoint.Repository;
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
    public class UserInfoModel : PageModel
    {
        private readonly KgAndPointDBContext _context;

        /// <summary>
        /// A CurrentPage of 0 or less makes the Skip count zero or negative, which Skip treats as
        /// skipping nothing.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 15;

        public UserInfoModel(KgAndPointDBContext context)
        {
            _context = context;
        }

        public IList<UserInfoDetail> userInfoList { get; set; }
        public List<UserInfo> userInfo { get; set; }
        public List<TotalPoint> totPoint { get; set; }
        public int Count { get; set; }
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
                TotalPoint totalPoint = new TotalPoint();
                List<UserInfo> userInfoQuery = await _context.UserInfoes
                                               .AsNoTracking()
                                               .ToListAsync();

                List<TotalPoint> totalPointList = await _context.TotalPoints
                                                           .AsNoTracking()
                                                           .ToListAsync();

                // StartDate becomes yyyy-MM-dd text, and TotalPoints starts at 0 so users without
                // a TotalPoint row show zero.
                userInfoList = userInfoQuery.Select(s => new UserInfoDetail
                {
                    PhoneNumber = s.PhoneNumber,
                    Email = s.Email,
                    Address = s.Address,
                    ProfileName = s.ProfileName,
                    StartDate = s.StartDate.ToString("yyyy-MM-dd"),
                    TotalPoints = 0
                }
                ).ToList();

                for (int i = 0; i < userInfoList.Count; i++)
                {
                    string phNo = userInfoList[i].PhoneNumber.ToString();
                    // Each user scans the whole totals list; when several rows share a phone
                    // number, the first one found wins.
                    totalPoint = totalPointList.Where(w => w.PhoneNumber == phNo).FirstOrDefault();

                    if (totalPoint != null)
                    {
                        userInfoList[i].TotalPoints = totalPoint.TotalPoints;
                    }
                }

                Count = userInfoList.Count;
                // Example: totals 50, 80, 80 with phones B and A on 80 sort as A 80, B 80, then
                // 50. CurrentPage 2 would skip the first 15.
                userInfoList = userInfoList
                    .OrderByDescending(o => o.TotalPoints).ThenBy(d => d.PhoneNumber).Skip(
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
