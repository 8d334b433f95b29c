// The namespaces that most test files of this project use.
global using System;
global using System.Collections;
global using System.Collections.Generic;
global using System.IO;
global using System.Threading;
global using System.Windows.Forms;
global using NewsGatorAPI.Tests;
global using Xunit;
global using ZalbeRio.GoPPC;
global using ZalbeRio.GoPPC.Controls;
global using ZalbeRio.GoPPC.Utils;
global using ZalbeRio.NewsGatorAPI;
