// The page's main world needs nothing beyond the utility scripts.
