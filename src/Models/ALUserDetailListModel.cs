/*
 * Holds only a list of user id strings.
 */
using System;
using System.Collections.Generic;

namespace DalviTec.Models
{
    public class ALUserDetailListModel
    {
        public List<String> userIdList { get; set; }
    }
}
