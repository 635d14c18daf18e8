/*
 * Records weight-based point top-ups from scanned codes and lists point history, and every
 * endpoint requires the ZALRELIN_KG header. A top-up parses the code into a location, a token, a
 * timestamp and a weight in kilograms, and rejects any token already stored in
 * PointDetailHistories. It then converts kilograms to points using the first KilogramAndPoints
 * row. Next it saves, in order, the updated TotalPoints row, a history row carrying the running
 * total, and a notification that GetNotiTable later pages through. Each of these steps calls
 * SaveChangesAsync on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using KgAndPoint.Models;
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;

namespace KgAndPoint.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PointDetailHistoryController : ControllerBase
    {
        private readonly KgAndPointDBContext _context;
        private const string HEADER_KEY = "ZALRELIN_KG";

        public PointDetailHistoryController(KgAndPointDBContext context)
        {
            _context = context;
        }

        // GET: api/PointDetailHistory
        [HttpGet]
        public async Task<ActionResult<IEnumerable<PointDetailHistory>>> GetPointDetailHistories()
        {
            if (Request.Headers.ContainsKey(HEADER_KEY))
            {
                string tokenNo = Request.Headers.FirstOrDefault(x => x.Key == HEADER_KEY).Value.FirstOrDefault();

                // Any registered user's token passes this check, and the list returned holds every
                // history row of every user.
                if (!_context.UserInfoes.Any(w => w.TokenNo == tokenNo))
                    return BadRequest();
            }
            else
            {
                return BadRequest();
            }

            List<PointDetailHistory> pntDetailList = await _context.PointDetailHistories.ToListAsync();
            
            return pntDetailList;
        }

        // GET: api/PointDetailHistory/5
        [HttpGet("{phoneNumber}")]
        public async Task<ActionResult<List<PointDetailHistory>>> GetPointDetailHistory(string phoneNumber)
        {
            // Null for an unknown phone number, which then fails the header comparison below.
            string usrToken = _context.UserInfoes.Where(w => w.PhoneNumber == phoneNumber).FirstOrDefault()?.TokenNo;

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

            // Returns only the ten most recent entries, ordered by descending Id.
            List<PointDetailHistory> pntDetailList = await _context.PointDetailHistories
                .Where(P => P.PhoneNumber == phoneNumber)
                .OrderByDescending(s => s.Id)
                .Take(10)
                .AsNoTracking()
                .ToListAsync();
            return pntDetailList;
        }

        //BarCode Top Up
        // POST: api/PointDetailHistory
        [HttpPost]
        public async Task<ActionResult<PointExchange>> PostPointDetailHistory(TopUpPoint topUpPnt)
        {
            KilogramAndPoint kgAndPoint = new KilogramAndPoint();
            ExStatusMsg exStatMsg = new ExStatusMsg();
            NotiTable notiTab = new NotiTable();
            PointDetailHistory pntDetailHis = new PointDetailHistory();
            PointExchange pntExchange = new PointExchange();
            UserInfoReturn userInfoRet = new UserInfoReturn();
            UserInfo userinformation = new UserInfo();
            userinformation = _context.UserInfoes.Where(w => w.PhoneNumber == topUpPnt.PhoneNumber).FirstOrDefault();

            if (Request.Headers.ContainsKey(HEADER_KEY))
            {
                string tokenNo = Request.Headers.FirstOrDefault(x => x.Key == HEADER_KEY).Value.FirstOrDefault();

                // The same lookup later supplies ProfileName for the response, so a missing user
                // is refused here.
                if (userinformation == null || tokenNo != userinformation.TokenNo)
                    return BadRequest();
            }
            else
            {
                return BadRequest();
            }

            //WeightCode or QR Code validation checking
            string pattern = "[a-zA-Z0-9_\\[\\$\\*\\-\\+\\@\\#\\^\\&\\(\\)\\{\\}\\]]+(comma)[a-zA-Z0-9_\\[\\$\\*\\-\\+\\@\\#\\^\\&\\(\\)\\{\\}\\]]+(comma)[0-9]+(comma)[0-9\\.]+(kg)$";
            // The pattern expects four fields joined by the literal text "comma": two fields of
            // letters, digits and the listed symbols, a digits-only timestamp, and a decimal
            // weight ending in "kg".
            Match match = Regex.Match(topUpPnt.WeightCode, pattern);

            // Validation failures return StatusCode 0 with an empty UserInfoReturn rather than an
            // HTTP error status.
            if (!match.Success)
            {
                exStatMsg.StatusCode = 0;
                exStatMsg.StatusMsg = "Your QR Code is invalid.";
                pntExchange.StatusMsgObj = exStatMsg;
                pntExchange.UserInfo = userInfoRet;
                return pntExchange;
            }

            // For the input A1commaT9comma1700comma2.5kg, the split yields location A1, token T9,
            // timestamp 1700 and a weight of 2.5 kilograms.
            string[] qrCode = topUpPnt.WeightCode.Split("comma");
            string location = qrCode[0];
            string tokens = qrCode[1];
            string timeStp = qrCode[2];
            qrCode[3] = qrCode[3].ToLower();
            double kg = Convert.ToDouble(qrCode[3].Replace("kg", ""));

            // Each code's token can be redeemed once, because any earlier history row with the
            // same token blocks the top-up.
            PointDetailHistory pntToken = _context.PointDetailHistories
                .Where(w => w.Tokens == tokens)
                .FirstOrDefault();

            if (pntToken != null)
            {
                exStatMsg.StatusCode = 0;
                exStatMsg.StatusMsg = "Your QR Code is already Used.";
                pntExchange.StatusMsgObj = exStatMsg;
                pntExchange.UserInfo = userInfoRet;
                return pntExchange;
            }

            TotalPoint totPoint = _context.TotalPoints
                .Where(w => w.PhoneNumber == topUpPnt.PhoneNumber)
                .FirstOrDefault();

            // Only the first rate row is used, and points = kg × Points / Kilogram; with 10 Points
            // per 1 Kilogram, 2.5 kg earns 25 points.
            kgAndPoint = _context.KilogramAndPoints.FirstOrDefault();

            // A user's first top-up creates their TotalPoint row with this point value, and later
            // top-ups add to the stored total.
            if (totPoint == null)
            {
                totPoint = new TotalPoint();
                totPoint.PhoneNumber = topUpPnt.PhoneNumber;
                double point = kg * kgAndPoint.Points / kgAndPoint.Kilogram;

                pntDetailHis.Point = point;
                totPoint.TotalPoints = point;
                _context.TotalPoints.Add(totPoint);
                await _context.SaveChangesAsync();
            }
            else
            {
                double point = kg * kgAndPoint.Points / kgAndPoint.Kilogram;
                pntDetailHis.Point = point;
                totPoint.TotalPoints = totPoint.TotalPoints + point;
                _context.Attach(totPoint).State = EntityState.Modified;
                await _context.SaveChangesAsync();
            }

            //Save PointDetailHistory Record
            pntDetailHis.PhoneNumber = topUpPnt.PhoneNumber;
            pntDetailHis.Kilogram = kg;
            // Stores the running total after this top-up next to the points just earned.
            pntDetailHis.TotalPoint = totPoint.TotalPoints;
            pntDetailHis.Date = DateTime.Now.ToString("yyyy-MM-dd");
            pntDetailHis.Location = location;
            pntDetailHis.Description = topUpPnt.Description;
            pntDetailHis.Tokens = tokens;
            _context.PointDetailHistories.Add(pntDetailHis);
            await _context.SaveChangesAsync();

            //Save Notification Record
            notiTab.PhoneNumber = topUpPnt.PhoneNumber;
            notiTab.NotiMsg = "You've got " + pntDetailHis.Point + " points as reward.";
            notiTab.NotiDate = DateTime.Now.ToString("yyyy-MM-dd");
            notiTab.IsDelete = "No";
            notiTab.IsRead = "No";
            // The notification keeps the timestamp taken from the code, while NotiDate is the
            // server's current date.
            notiTab.TimeStp = timeStp;
            _context.NotiTables.Add(notiTab);
            await _context.SaveChangesAsync();

            //return object data
            exStatMsg.StatusCode = 1;
            exStatMsg.StatusMsg = "Success.";

            userInfoRet.PhoneNumber = topUpPnt.PhoneNumber;
            userInfoRet.ProfileName = userinformation.ProfileName;
            userInfoRet.TotalPoints = totPoint.TotalPoints;
            // Converts the total to kyats with the same rate row: 25 points at 100 Kyats per 10
            // Points gives 250.
            userInfoRet.kyats = totPoint.TotalPoints * kgAndPoint.Kyats / kgAndPoint.Points;
            userInfoRet.isNotiOn = 1;

            pntExchange.StatusMsgObj = exStatMsg;
            pntExchange.UserInfo = userInfoRet;

            return pntExchange;
        }
    }
}
