/*
 * Serves a user's notifications ten per page and soft-deletes single notifications. Both actions
 * compare the ZALRELIN_KG request header with the TokenNo stored in UserInfoes for the phone
 * number that owns the data. Reading a page also marks every returned notification that was still
 * unread as IsRead = "Yes", saving one row at a time. Deletion only sets IsDelete = "Yes", and the
 * paging query skips such rows, so a deleted notification drops out of later pages.
 */
using KgAndPoint.Models;
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace KgAndPoint.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class NotiTableController : ControllerBase
    {
        private readonly KgAndPointDBContext _context;
        private const string HEADER_KEY = "ZALRELIN_KG";

        public NotiTableController(KgAndPointDBContext context)
        {
            _context = context;
        }

        // POST: api/NotiTable
        [HttpPost]
        public async Task<ActionResult<NotiReturn>> GetNotiTable(NotiParam notiParam)
        {
            // Null when no user has this phone number, so a request for an unknown number fails
            // the comparison below whenever the header carries a value.
            string usrToken = _context.UserInfoes.Where(w => w.PhoneNumber == notiParam.PhoneNumber).FirstOrDefault()?.TokenNo;

            if (Request.Headers.ContainsKey(HEADER_KEY))
            {
                string tokenNo = Request.Headers.FirstOrDefault(x => x.Key == HEADER_KEY).Value.FirstOrDefault();

                if (tokenNo != usrToken)
                    return BadRequest();
            }
            else
            {
                return BadRequest();
            }

            int countPage = 0;
            int remainder = 0;

            NotiReturn notiRet = new NotiReturn();

            List<NotiMsgObject> notiTableList = new List<NotiMsgObject>();

            // Loads all of the user's non-deleted notifications, newest Id first, without
            // tracking, and pages them in memory afterwards.
            List<NotiTable> notiTabList = await _context.NotiTables
                .Where(w => w.PhoneNumber == notiParam.PhoneNumber && w.IsDelete != "Yes")
                .OrderByDescending(o => o.Id)
                .ThenByDescending(d => d.IsRead)
                .AsNoTracking()
                .ToListAsync();

            notiRet.PhoneNumber = notiParam.PhoneNumber;
            notiRet.CurrentPage = notiParam.CurrentPage;

            // An empty list or an out-of-range page still returns the phone number and page, but
            // leaves the totals and the message list unset.
            if (notiTabList.Count == 0)
            {
                return notiRet;
            }

            // Ceiling division by a page size of 10: 23 records give 2 full pages plus a remainder
            // of 3, so there are 3 pages.
            countPage = notiTabList.Count / 10;
            remainder = notiTabList.Count % 10;

            if (remainder > 0)
                countPage++;

            if (notiParam.CurrentPage > countPage || notiParam.CurrentPage < 1)
            {
                return notiRet;
            }

            notiRet.TotalRecords = notiTabList.Count;
            notiRet.TotalPageCount = countPage;

            int end = notiParam.CurrentPage * 10;

            NotiTable notiTable;

            int start = end - 10;

            // Page 3 gives start 20 and end 30, and with 23 records the break stops after index
            // 22, so the last page may hold fewer than ten.
            for (int i = start; i < end; i++)
            {
                if (notiTabList.Count <= i)
                    break;

                NotiMsgObject msgObj = new NotiMsgObject();
                msgObj.Id = notiTabList[i].Id;
                msgObj.NotiMsg = notiTabList[i].NotiMsg;
                msgObj.NotiDate = notiTabList[i].NotiDate;
                msgObj.PinNumber = notiTabList[i].PinNumber;

                notiTableList.Add(msgObj);

                if (notiTabList[i].IsRead != "Yes")
                {
                    // The listed rows are untracked, so the entity is fetched again through the
                    // context so that the IsRead change is saved.
                    notiTable = _context.NotiTables.Where(w => w.Id == msgObj.Id).FirstOrDefault();
                    notiTable.IsRead = "Yes";
                    await _context.SaveChangesAsync();
                }
            }

            notiRet.NotiMsgObj = notiTableList;

            return notiRet;
        }

        //Delete : api/NotiTable/{id}
        [HttpDelete("{id}")]
        public async Task<ActionResult<NotiDeleteStatus>> DeleteNotiTable(int id)
        {
            NotiDeleteStatus notiDeleteStatus = new NotiDeleteStatus();
            // An unknown id gets StatusCode 0 before any header check is made.
            var notiTable = await _context.NotiTables.FindAsync(id);
            if (notiTable == null)
            {
                notiDeleteStatus.StatusCode = 0;
                notiDeleteStatus.StatusMsg = "Notification does not exist.";
                return notiDeleteStatus;
            }

            // The token is looked up through the notification's own phone number, so only the
            // owner's token can delete it.
            string usrToken = _context.UserInfoes.Where(w => w.PhoneNumber == notiTable.PhoneNumber).FirstOrDefault()?.TokenNo;

            if (Request.Headers.ContainsKey(HEADER_KEY))
            {
                string tokenNo = Request.Headers.FirstOrDefault(x => x.Key == HEADER_KEY).Value.FirstOrDefault();

                if (tokenNo != usrToken)
                    return BadRequest();
            }
            else
            {
                return BadRequest();
            }

            // Soft delete: the row stays in the table, but GetNotiTable filters out rows with
            // IsDelete == "Yes".
            notiTable.IsDelete = "Yes";
            _context.SaveChanges();
            notiDeleteStatus.StatusCode = 1;
            notiDeleteStatus.StatusMsg = "Successfully Deleted.";
            return notiDeleteStatus;
        }
    }
}
