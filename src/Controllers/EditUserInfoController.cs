/*
 * Serves and edits a user's profile and moves a user to a new phone number. Every endpoint
 * authenticates by comparing the WMM_KG header with the TokenNo stored in UserInfoes for the phone
 * number involved. A missing header or a mismatch gives BadRequest. Changing the number rewrites
 * it in PointDetailHistory, TotalPoint and NotiTable rows first, then in UserInfo itself. Each
 * helper saves on its own, so the tables are updated one after another rather than together.
 */
using System.Collections.Generic;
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
    public class EditUserInfoController : ControllerBase
    {
        private readonly KgAndPointDBContext _context;
        private const string HEADER_KEY = "WMM_KG";
        public EditUserInfoController(KgAndPointDBContext context)
        {
            _context = context;
        }

        [Route("GetUserInfo")]
        [HttpGet("{phoneNumber}")]
        public async Task<ActionResult<UserInformation>> GetEditUserInfo(string phoneNumber)
        {
            // The token is null when no user has this phone number.
            string tkn = _context.UserInfoes.Where(w => w.PhoneNumber == phoneNumber)
                                            .FirstOrDefault()?.TokenNo;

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

            UserInformation getUserInfo = new UserInformation();            
            UserInfo usrInfo = new UserInfo();            
            usrInfo = _context.UserInfoes.Where(w => w.PhoneNumber == phoneNumber)
                                         .FirstOrDefault();
            // An unknown phone number has no token, so the check above already refuses it.
            if (usrInfo == null)
            {
                return getUserInfo;
            }            
            // Only these four fields are copied, so TokenNo and other stored columns are not
            // returned.
            getUserInfo.PhoneNumber = phoneNumber;
            getUserInfo.Email = usrInfo.Email;
            getUserInfo.Address = usrInfo.Address;
            getUserInfo.ProfileName = usrInfo.ProfileName;
            return getUserInfo;                        
        }

        [HttpPost]
        public async Task<ActionResult<ExStatusMsg>> PostEditUserInfo(UserInformation userInfo)
        {
            string tkn = _context.UserInfoes.Where(w => w.PhoneNumber == userInfo.PhoneNumber)
                                            .FirstOrDefault()?.TokenNo;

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

            ExStatusMsg statusMsg = new ExStatusMsg();
            UserInfo usrInfo = new UserInfo();
            usrInfo = _context.UserInfoes.Where(w => w.PhoneNumber == userInfo.PhoneNumber)
                                         .FirstOrDefault();
            if (usrInfo == null)
            {
                statusMsg.StatusCode = 0;
                statusMsg.StatusMsg = "Your Profile does not exist.";
                return statusMsg;
            }            
            // usrInfo is tracked by the context, so SaveChanges writes these assignments,
            // including null values sent in the request.
            usrInfo.Email = userInfo.Email;
            usrInfo.Address = userInfo.Address;
            usrInfo.ProfileName = userInfo.ProfileName;
            _context.SaveChanges();

            statusMsg.StatusCode = 1;
            statusMsg.StatusMsg = "Successfully Updated.";
            return statusMsg;
        }

        [Route("ChangePhoneNumber")]
        [HttpPost]
        public async Task<ActionResult<ExStatusMsg>> PostChangePhoneNumber(ChangePhoneNo chgPhNo)
        {
            ExStatusMsg statusMsg = new ExStatusMsg();
            UserInfo userInfo = new UserInfo();

            // The lookup by old number comes before the header check, so an unknown old number
            // gets status 0 rather than BadRequest.
            userInfo = _context.UserInfoes.Where(w => w.PhoneNumber == chgPhNo.OldPhoneNo).FirstOrDefault();

            if (userInfo == null)
            {
                statusMsg.StatusCode = 0;
                statusMsg.StatusMsg = "Your phone number does not exist.";
                return statusMsg;
            }

            // The id is kept because userInfo is reused below for the new-number lookup and
            // becomes null on the success path.
            int id = userInfo.Id;
            if (Request.Headers.ContainsKey(HEADER_KEY))
            {
                var headerValue = Request.Headers.FirstOrDefault(x => x.Key == HEADER_KEY).Value.FirstOrDefault();
                if (headerValue != userInfo.TokenNo)
                {
                    return BadRequest();
                }
            }
            else
            {
                return BadRequest();
            }

            // A new number already held by any user stops the change before any row is touched.
            userInfo = _context.UserInfoes.Where(w => w.PhoneNumber == chgPhNo.NewPhoneNo).FirstOrDefault();

            if (userInfo != null)
            {
                statusMsg.StatusCode = 0;
                statusMsg.StatusMsg = "Your new Phone No : " + chgPhNo.NewPhoneNo + " is already exist.";
                return statusMsg;
            }
            //Update Phone Number to PointDetailHistory table.
            UpdatePointDetailHistory(chgPhNo.OldPhoneNo, chgPhNo.NewPhoneNo);

            //Update Phone Number to totalpoints table and get total point.
            double totPnt = UpdateTotalPoint(chgPhNo.OldPhoneNo, chgPhNo.NewPhoneNo);

            //Update Phone Number to notitables table.
            UpdateNotiTable(chgPhNo.OldPhoneNo, chgPhNo.NewPhoneNo);

            UserInfo usrInfo = new UserInfo();
            // The user is looked up by the saved id, since its PhoneNumber still holds the old
            // number until it is assigned below.
            usrInfo = _context.UserInfoes.Where(w => w.Id == id).FirstOrDefault();            
            usrInfo.PhoneNumber = chgPhNo.NewPhoneNo;
            _context.Attach(usrInfo).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            _context.SaveChanges();

            statusMsg.StatusCode = 1;
            statusMsg.StatusMsg = "Successfully Updated.";
            return statusMsg;
        }

        /// <summary>
        /// Reads matching rows untracked, then loads each row tracked by Id, sets the new number
        /// and saves per row. Three history rows therefore cost one list query plus three lookups
        /// and three SaveChanges calls.
        /// </summary>
        private void UpdatePointDetailHistory(string oldPhone, string newPhone)
        {
            List<PointDetailHistory> pntHis = new List<PointDetailHistory>();
            PointDetailHistory pntUpd = new PointDetailHistory();

            pntHis = _context.PointDetailHistories.Where(P => P.PhoneNumber == oldPhone)
                                            .AsNoTracking().ToList();
            if (pntHis.Count > 0) { 
                foreach(var pntDetail in pntHis) 
                {
                    pntUpd = _context.PointDetailHistories.Where(w => w.Id == pntDetail.Id)
                                                          .FirstOrDefault();
                    pntUpd.PhoneNumber = newPhone;
                    _context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Moves the single balance row, if any, to the new number and returns its points, or 0
        /// when the user has no balance row.
        /// </summary>
        private double UpdateTotalPoint(string oldPhone, string newPhone)
        {
            TotalPoint totPnt = new TotalPoint();

            totPnt = _context.TotalPoints.Where(w => w.PhoneNumber == oldPhone)
                                        .FirstOrDefault();
            if (totPnt != null)
            {
                totPnt.PhoneNumber = newPhone;
                _context.SaveChanges();
                return totPnt.TotalPoints;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same per-row pattern as UpdatePointDetailHistory: an untracked list, then a tracked
        /// reload and a save for each notification row.
        /// </summary>
        private void UpdateNotiTable(string oldPhone, string newPhone)
        {
            List<NotiTable> notiTabList = new List<NotiTable>();
            NotiTable notiUpd = new NotiTable();

            notiTabList = _context.NotiTables.Where(w => w.PhoneNumber == oldPhone)
                                        .AsNoTracking().ToList();
            if (notiTabList.Count > 0)
            {
                foreach (var notiTab in notiTabList)
                {
                    notiUpd = _context.NotiTables.Where(w => w.Id == notiTab.Id)
                                                 .FirstOrDefault();
                    notiUpd.PhoneNumber = newPhone;
                    _context.SaveChanges();
                }
            }
        }        
    }
}
