/*
 * Turns a tag's page value into a list of 1-based page numbers for placing a signature.
 * ParsePageTag reads the Page entry only when the tag also carries an X or Y position; otherwise
 * it returns just the current page. GetPages does the parsing against the document's page count,
 * expanding ranges, and falls back to every page when no value is given.
 */
using Patagames.Pdf.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixnetec.SignPro.Services.Exceptions;


namespace Ixnetec.SignPro.Services.API
{
    internal class PageTagParser
    {
        internal static List<int> ParsePageTag(Dictionary<string, string> tagDictionary, PdfDocument doc, int currentPage)
        {
            List<int> pages = new List<int>();

            // Presence of X or Y decides the branch. A missing Page key then becomes an empty
            // string, which GetPages treats as every page.
            if (tagDictionary.ContainsKey("X") || tagDictionary.ContainsKey("Y"))
            {
                string pagesText = tagDictionary.ContainsKey("Page") ? tagDictionary["Page"] : string.Empty;

                //parse pages
                pages = GetPages(doc, pagesText);
            }
            else //critical tags missing add signature to current page only once
            {
                pages.Add(currentPage);
            }

            return pages;
        }

        internal static List<int> GetPages(PdfDocument doc, string pages)
        {
            List<int> finalNumbers = new List<int>();

            if (!string.IsNullOrEmpty(pages))
            {
                string pattern = @"\r\n?|\n";
                string replacement = string.Empty;
                string result = Regex.Replace(pages, pattern, replacement);

                // Curly and straight double quotes are stripped so that a value like “3” parses as
                // a plain number.
                pages = pages.Replace("”", string.Empty);
                pages = pages.Replace("“", string.Empty);
                pages = pages.Replace("\"", string.Empty);

                List<int> numbersList = new List<int>();
                // Colons separate items, each a single page or a start-end range; for example
                // "2-4:3" on a 10-page document gives 2,3,4,3, which Distinct reduces to 2,3,4.
                if (pages.Contains(":"))
                {
                    string[] splitted = pages.Split(':');

                    foreach (string item in splitted)
                    {
                        if (item.Contains("-"))
                        {
                            var range = item.Split('-');

                            // A reversed range such as 5-2 is rejected, and non-numeric parts
                            // throw from int.Parse.
                            if (int.Parse(range[0]) > int.Parse(range[1]))
                            {
                                throw new EnterpriseApiException("Unexpected Page Range");
                            }
                            else
                            {
                                // Only the range end is clamped to the page count, so "5-20" on 8
                                // pages yields 5 to 8; single page numbers are added without
                                // clamping.
                                int last = Math.Min(int.Parse(range[1]), doc.Pages.Count);
                                for (int i = int.Parse(range[0]); i <= last; i++)
                                {
                                    numbersList.Add(i);
                                }
                            }
                        }
                        else
                        {
                            numbersList.Add(int.Parse(item));
                        }
                    }

                    finalNumbers = numbersList.Distinct().ToList();
                }
                else if (pages.Contains("-"))
                {
                    var range = pages.Split('-');

                    if (int.Parse(range[0]) > int.Parse(range[1]))
                    {
                        throw new EnterpriseApiException("Unexpected Page Range");
                    }
                    else
                    {
                        int last = Math.Min(int.Parse(range[1]), doc.Pages.Count);
                        for (int i = int.Parse(range[0]); i <= last; i++)
                        {
                            finalNumbers.Add(i);
                        }
                    }

                }
                else
                {
                    finalNumbers.Add(int.Parse(pages));
                }
            }
            else
            {
                // With no page value, every page from 1 through the document's page count is
                // returned.
                for (int j = 1; j <= doc.Pages.Count; j++)
                {
                    finalNumbers.Add(j);
                }

            }
            return finalNumbers;
        }
    }
}
