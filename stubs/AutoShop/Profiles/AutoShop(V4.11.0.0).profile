The host stand-in's profile (AutoShop 4.11.0.0).
