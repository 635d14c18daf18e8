/*
 * Exchanges a user's points for a prepaid phone-bill pin. The caller must send the WMM_KG header
 * with the TokenNo stored for the phone number. Inside a serializable transaction, the point
 * balance is converted to kyats using the first KilogramAndPoint row, and the earliest-expiring
 * matching PhoneBill is removed. The deduction is then logged in PointDetailHistory, the
 * TotalPoint balance is lowered, and a notification carrying the pin is stored. Each step saves
 * separately, but all saves run in one transaction, so nothing persists unless Commit is reached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using KgAndPoint.Models;
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KgAndPoint.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class BillExchangeController : ControllerBase
    {
        private readonly KgAndPointDBContext _context;
        private const string HEADER_KEY = "WMM_KG";

        public BillExchangeController(KgAndPointDBContext context)
        {
            _context = context;
        }
        [HttpPost]
        public async Task<ActionResult<ExStatusMsg>> PostBillExchange(BillExchange billExchange)
        {
            double deductPnt = 0;
            double noOfPoint = 0;            
            KilogramAndPoint kgAndPnt = new KilogramAndPoint();
            PhoneBill phBill = new PhoneBill();
            NotiTable notiTab = new NotiTable();
            ExStatusMsg statusMsg = new ExStatusMsg();
            // The token is null when no user has this phone number.
            string tkn = _context.UserInfoes.Where(w => w.PhoneNumber == billExchange.PhoneNumber).FirstOrDefault()?.TokenNo;

            if (Request.Headers.ContainsKey(HEADER_KEY))
            {
                var headerValue = Request.Headers.FirstOrDefault(x => x.Key == HEADER_KEY).Value.FirstOrDefault();
                if (headerValue != tkn)
                {
                    return BadRequest();
                }
            }
            else
            {
                return BadRequest();
            }

            // Zero or negative amounts are refused before any database work.
            if (billExchange.Amount <= 0)
            {
                return BadRequest();
            }

            // Serializable isolation keeps the rows read here locked until commit, so concurrent
            // exchanges reading the same balance or bill wait instead of both proceeding.
            using (var transaction = await _context.Database.BeginTransactionAsync(IsolationLevel.Serializable))
            {
                var totPoints = new TotalPoint();
                totPoints = _context.TotalPoints.Where(w => w.PhoneNumber == billExchange.PhoneNumber)
                                           .FirstOrDefault();
                kgAndPnt = _context.KilogramAndPoints.FirstOrDefault();
                // Converts points to kyats: with TotalPoints 500, Kyats 1000 and Points 100, the
                // result is 500 * 1000 / 100 = 5000. A missing TotalPoint row counts as a balance
                // of 0.
                noOfPoint = ((totPoints?.TotalPoints ?? 0) * kgAndPnt.Kyats) / kgAndPnt.Points;

                if (noOfPoint < billExchange.Amount)
                {
                    statusMsg.StatusCode = 0;
                    statusMsg.StatusMsg = "You don't have enough point to get this prize.";
                    return statusMsg;
                }
                // Amount and SIM type must match exactly, and the bill expiring soonest is used
                // first.
                phBill = _context.PhoneBills.Where(w => w.Amount == billExchange.Amount && w.Simtype == billExchange.SimCardType)
                                            .OrderBy(o => o.ExpirationDate).FirstOrDefault();

                if (phBill == null)
                {
                    statusMsg.StatusCode = 0;
                    statusMsg.StatusMsg = "There is no your selected prize in server at the moment, we will support this prize as soon as possible";
                    return statusMsg;
                }

                // Removing the row claims the bill; the phBill object stays in memory, so its
                // PinCode is still available for the notification.
                _context.PhoneBills.Remove(phBill);
                await _context.SaveChangesAsync();

                // Inverse of the conversion: an amount of 3000 with Points 100 and Kyats 1000
                // deducts 300 points. totPoints is non-null here, because a missing row yields 0
                // kyats, which fails the earlier check for any positive amount.
                deductPnt = (billExchange.Amount * kgAndPnt.Points) / kgAndPnt.Kyats;
                totPoints.TotalPoints = totPoints.TotalPoints - deductPnt;

                PointDetailHistory ptDetailHistory = new PointDetailHistory();
                ptDetailHistory.PhoneNumber = totPoints.PhoneNumber;
                ptDetailHistory.Point = deductPnt;
                // The history row records the balance after the deduction.
                ptDetailHistory.TotalPoint = totPoints.TotalPoints;
                ptDetailHistory.Description = "Exchange bill.";
                ptDetailHistory.Date = DateTime.Now.ToString("yyyy-MM-dd");
                _context.PointDetailHistories.Add(ptDetailHistory);
                await _context.SaveChangesAsync();

                // Sets the balance entity's state to Modified, so all of its columns are written
                // on save.
                _context.Attach(totPoints).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                await _context.SaveChangesAsync();

                notiTab.PhoneNumber = billExchange.PhoneNumber;
                // The pin is stored both in the message text and in PinNumber.
                notiTab.NotiMsg = "You've already took " + billExchange.Amount + "MMK of " + billExchange.SimCardType +
                                  " as reward, your pin code is [" + phBill.PinCode + "]";            
                notiTab.IsRead = "No";
                notiTab.IsDelete = "No";
                notiTab.NotiDate = DateTime.Now.ToString("yyyy-MM-dd");
                notiTab.PinNumber = phBill.PinCode;
                _context.NotiTables.Add(notiTab);
                await _context.SaveChangesAsync();

                // Without Commit, disposing the transaction rolls back every save above.
                transaction.Commit();
            }

            statusMsg.StatusCode = 1;
            statusMsg.StatusMsg = "Success";
            return statusMsg;
        }        
    }
}
