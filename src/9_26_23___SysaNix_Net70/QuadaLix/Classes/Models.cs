using System;
using System.ComponentModel;

namespace QuadaLix
{
    public class LoyaltyInfo
    {
        public string PointsEarned { get; set; }
        public string PointsUsed { get; set; }
        public string PointsAvailable { get; set; }
    }


    public class RetailRecord
    {
        private string _Description;
        private DateTime _OrderDate;

        public RetailRecord()
        {
            OrderDate = System.DateTime.Parse("2000-01-01");
            Description = "";
        }

        public DateTime OrderDate
        {
            get { return _OrderDate; }
            set { _OrderDate = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public string OrderDateFormatted
        {
            get { return OrderDate.ToString("d"); }
        }

    }


    public class TaskReturn
    {
        public object TaskObject { get; set; }
        public string ErrorMessage { get; set; }

        public TaskReturn()
        {
            ErrorMessage = "";
        }

        public TaskReturn(object taskObject, string errorMessage)
        {
            TaskObject = taskObject;
            ErrorMessage = errorMessage;
        }
    }

}
