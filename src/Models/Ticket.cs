/*
 * Ticket fields read from JSON, plus StatusIcon, which turns the status and transfer status into
 * an embedded image for display.
 */
using Newtonsoft.Json;
using Xamarin.Forms;
using IxneLio.Utils;

namespace IxneLio.Models
{
    public class Ticket
    {
        public int TicketId { get; set; }
        public int TicketStatusId { get; set; }
        public int TicketTransferStatusId { get; set; }
        public bool TicketExpired { get; set; }
        public string EventName { get; set; }
        public string Location { get; set; }
        public string LocationAddress { get; set; }
        public string DateAndTime { get; set; }
        public string TicketTypeDescription { get; set; }
        public decimal NetPrice { get; set; }
        public decimal PresalePrice { get; set; }
        public decimal TotalPrice { get; set; }
        public string MediaUrl { get; set; }
        public bool HasImage { get; set; }
        public string BarCode { get; set; }
        public bool HasSeatMap { get; set; }
        public string SeatMapUrl { get; set; }
        public string SmartCardSerialNumber { get; set; }
        public string TicketNumber { get; set; }
        public string SystemId { get; set; }
        public string FiscalSign { get; set; }
        public string EmissionDate { get; set; }

        /// <summary>
        /// JsonIgnore keeps it out of the JSON. It is computed on each read, giving a new
        /// ImageSource every time.
        /// </summary>
        [JsonIgnore]
        public ImageSource StatusIcon
        {
            get
            {
                // Checks run in order and the first hit wins. Expired, used, used-alt or cancelled
                // gives iconExpired whatever the transfer state. Next come in transfer, pending,
                // and transferred or refused. Anything else keeps the green check. An expired
                // ticket in transfer thus shows iconExpired, loaded as
                // IxneLio.Assets.images.iconExpired.png.
                string icon = "iconCheckCircleGreen";
                if (TicketExpired || TicketStatusId == (int)TicketStatusEnum.Used || TicketStatusId == (int)TicketStatusEnum.UsedAlt || TicketStatusId == (int)TicketStatusEnum.Cancelled)
                    icon = "iconExpired";
                else if (TicketTransferStatusId == (int)TicketStatusTransferEnum.InTransfer)
                    icon = "iconTransfer";
                else if (TicketTransferStatusId == (int)TicketStatusTransferEnum.Pending)
                    icon = "iconPending";
                else if (TicketTransferStatusId == (int)TicketStatusTransferEnum.Transferred || TicketTransferStatusId == (int)TicketStatusTransferEnum.Refused)
                    icon = "iconCloseCircleRed";
                return ImageSource.FromResource("IxneLio.Assets.images." + icon + ".png", typeof(Ticket).Assembly);
            }
        }
    }
}
