/*
 * Shapes for paged notifications. NotiParam names a phone number and page. NotiReturn answers with
 * page and record counts plus NotiMsgObject items. NotiDeleteStatus reports a delete result as a
 * code and message.
 */
using KgAndPoint.Repository;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class NotiMsgObject
    {
        public int Id { get; set; }
        public string NotiMsg { get; set; }
        public string NotiDate { get; set; }
        public string PinNumber { get; set; }
    }

    public class NotiParam
    {
        public string PhoneNumber { get; set; }
        public int CurrentPage { get; set; }
    }

    public class NotiDeleteStatus
    {
        public int StatusCode { get; set; }
        public string StatusMsg { get; set; }
    }

    public class NotiReturn
    {
        public string PhoneNumber { get; set; }
        public int TotalPageCount { get; set; }
        public int CurrentPage { get; set; }
        public int TotalRecords { get; set; }
        public List<NotiMsgObject> NotiMsgObj { get; set; }
    }
}
