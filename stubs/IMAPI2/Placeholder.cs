namespace Storage.Interop.IMAPIv2 { }
