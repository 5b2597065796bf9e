global using System.Buffers;
global using System.Text.Json;
global using System.Text.RegularExpressions;
global using Briraria.Delo.Srch.Reports.DocumentEnums;
global using Briraria.Delo.Srch.Reports.DocumentFragments;
global using Briraria.Delo.Srch.Reports.Documents;
global using Microsoft.EntityFrameworkCore;
global using Microsoft.Extensions.DependencyInjection;
