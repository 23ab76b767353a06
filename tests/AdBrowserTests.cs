/*
 * Checks AdBrowser on four points: the forest's domain list, the child OUs of a domain and of an
 * OU, and the groups in an OU with their down-level names and SIDs, and a switch to a second
 * domain. The expected names, DNs and SIDs depend on the content of the directory that the tests
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WemAdImporter.Core;
using WemAdImporter.Model;
using Xunit;

namespace WemAdImporter.Tests
{
    public class AdBrowserTests
    {
        [Fact]
        public void ForestDomainsAreSortedWithTheirNetBiosNames()
        {
            List<AdDomain> domains = AdBrowser.GetForestDomains();

            // The expected display form is the DNS name, two spaces and the NetBIOS name in
            // parentheses, in exactly this order.
            Assert.Equal(new[] { "corp.local  (CORP)", "emea.corp.local  (EMEA)" }, domains.Select(d => d.ToString()));
            Assert.Equal("DC=emea,DC=corp,DC=local", domains[1].DistinguishedName);
            Assert.Equal("corp.local", new AdBrowser().CurrentDomain.Fqdn);
        }

        [Fact]
        public void ChildOusOfDomainAndOfOu()
        {
            AdBrowser ad = new AdBrowser();

            // The names are sorted before comparing, so this check does not depend on the order in
            // which the OUs are returned.
            Assert.Equal(new[] { "Citrix", "Departments" }, ad.GetChildOus(ad.GetDefaultNamingContext()).Select(o => o.Name).OrderBy(n => n));
            AdBrowser.OuNode it = ad.GetChildOus("OU=Departments,DC=corp,DC=local").Single(o => o.Name == "IT");
            // The DN is compared ignoring case, so the casing of OU= and DC= in the returned DN
            // does not matter.
            Assert.Equal("OU=IT,OU=Departments,DC=corp,DC=local", it.DistinguishedName, ignoreCase: true);
            Assert.Equal("Servers", ad.GetChildOus(it.DistinguishedName).Single().Name);
            // A DN that does not exist must raise an exception rather than give an empty list.
            Assert.ThrowsAny<Exception>(() => ad.GetChildOus("OU=Missing,DC=corp,DC=local"));
        }

        [Fact]
        public void GroupsAreSortedWithDownLevelNameAndSidOfTheCurrentDomain()
        {
            List<AdDomain> domains = AdBrowser.GetForestDomains();
            AdBrowser ad = new AdBrowser(domains[0]);

            List<AdGroup> groups = ad.GetGroupsInOu("OU=Finance,OU=Departments,DC=corp,DC=local");
            Assert.Equal(new[] { "Accounting", "GG_Finance_Admins", "GG_Finance_Users" }, groups.Select(g => g.Name));
            Assert.Equal("CORP\\Accounting", groups[0].DownLevelName);
            Assert.Equal("S-1-5-21-1000-2000-3000-1103", groups[0].Sid);
            Assert.Equal("CN=Accounting,OU=Finance,OU=Departments,DC=corp,DC=local", groups[0].DistinguishedName, ignoreCase: true);

            ad.UseDomain(domains[1]);
            Assert.Equal(new[] { "EMEA\\EMEA_Admins", "EMEA\\EMEA_Sales" },
                ad.GetGroupsInOu("OU=Groups,DC=emea,DC=corp,DC=local").Select(g => g.DownLevelName));
            // Groups read before UseDomain still carry the CORP prefix, so switching the domain
            // must not change results that were already returned.
            Assert.Equal("CORP\\Accounting", groups[0].DownLevelName);
        }
    }
}
