/*
 * ServiceDepartment holds a department name, which it also uses as its Gid, and a one-letter short
 * form of that name. ServiceGroup is a list of ServiceRecord items that carries the same header
 * fields as ServiceDepartment, plus a flag for whether prices are visible.
 */
using System.Collections.Generic;
using QuadaLix;

namespace OBRERIX
{
    public class ServiceDepartment
    {
        public string Gid { get; set; }
        public string Department { get; set; }
        public string DepartmentShort { get; set; }
        public bool PriceHidden { get; set; }

        public ServiceDepartment(string department)
        {
            Gid = department;
            Department = department;
            // An empty name gives an empty short form, and "Color" gives "C".
            DepartmentShort = department.Length > 0 ? department.Substring(0, 1) : "";
        }
    }

    public class ServiceGroup : List<ServiceRecord>
    {
        public string Gid { get; set; }
        public string Department { get; set; }
        public string DepartmentShort { get; set; }
        public bool PriceVisible { get; set; }

        public ServiceGroup(string gid, string department, string departmentShort, bool priceVisible)
        {
            Gid = gid;
            Department = department;
            DepartmentShort = departmentShort;
            PriceVisible = priceVisible;
        }
    }
}
